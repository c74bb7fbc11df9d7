using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Values;

namespace GalrozaOne.Server.Objects
{
    /// <summary>
    /// Space allocated to one account
    /// </summary>
    [DataContract(Name = "AccountSpace")]
    public record AccountSpace
    {
        /// <summary>
        /// Gets the account.
        /// </summary>
        [DataMember(Name = "Account")]
        public AccountName Account { get; init; }

        /// <summary>
        /// Gets the allowed space.
        /// </summary>
        [DataMember(Name = "Allowed")]
        public SizeValue Allowed { get; init; }

        /// <summary>
        /// Gets the allowed origin.
        /// </summary>
        [DataMember(Name = "AllowedOrigin")]
        public AllowedSpaceOrigin AllowedOrigin { get; init; }
    }
}
