using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Supervision
{
    /// <summary>
    /// Summary of an operation (a backup session) reported by a <see cref="SupervisionEvent"/>.
    /// </summary>
    [DataContract(Name = "OperationSummary")]
    public record OperationSummary
    {
        /// <summary>
        /// The outcome for the account.
        /// </summary>
        [DataMember(Name = "Account", EmitDefaultValue = false)]
        public AccountOperationSummary Account { get; init; }
    }

    /// <summary>
    /// The outcome of an operation for one account.
    /// </summary>
    [DataContract(Name = "AccountOperationSummary")]
    public record struct AccountOperationSummary
    {
        /// <summary>
        /// True when the operation ended with only part of the data processed.
        /// </summary>
        [DataMember(Name = "IsPartiallyOK", EmitDefaultValue = false)]
        public bool IsPartiallyOK { get; init; }
    }
}
