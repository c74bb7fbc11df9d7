using System.Runtime.Serialization;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Spaces access
    /// </summary>
    [DataContract]
    public class AllowedSpace
    {
        /// <summary>
        /// The account
        /// </summary>
        private AccountName _accountName;

        /// <summary>
        /// The from strategy
        /// </summary>
        private long? _fromStrategy;

        /// <summary>
        /// From a command-line parameter
        /// </summary>
        private long? _fromParameter;

        /// <summary>
        /// From ancestors
        /// </summary>
        private long? _fromAncestors;

        /// <summary>
        /// Gets/sets the account
        /// </summary>
        [DataMember(Name = "Account")]
        public AccountName AccountName { get => _accountName; set => _accountName = value; }

        /// <summary>
        /// Gets the maximum space available
        /// </summary>
        public long? Allowed => FromStrategy ?? FromParameter ?? FromAncestors;

        /// <summary>
        /// Where the space allowance comes from
        /// </summary>
        public AllowedSpaceOrigin Origin => FromStrategy == null ? FromParameter == null ? AllowedSpaceOrigin.InheritedStrategy : AllowedSpaceOrigin.Parameter : AllowedSpaceOrigin.Strategy;

        /// <summary>
        /// Gets/sets the space coming from the backup strategy
        /// </summary>
        [DataMember(Name = "FromStrategy")]
        public long? FromStrategy { get => _fromStrategy; set => _fromStrategy = value; }

        /// <summary>
        /// Gets/sets the space coming from a command-line parameter
        /// </summary>
        [DataMember(Name = "FromParameter")]
        public long? FromParameter { get => _fromParameter; set => _fromParameter = value; }

        /// <summary>
        /// Gets/sets the space coming from ancestors
        /// </summary>
        [DataMember(Name = "FromAncestors")]
        public long? FromAncestors { get => _fromAncestors; set => _fromAncestors = value; }
    }
}
