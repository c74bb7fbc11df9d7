using GalrozaOne.Core.Objects.Security;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Supervision
{
	/// <summary>SupervisionQuota</summary>
	[DataContract(Name = "SupervisionQuota")]
	public class SupervisionQuota
    {
		/// <summary>Gets the account name.</summary>
		[DataMember(Name = "AccountName")]
		public AccountName AccountName { get; init; }

		/// <summary>Gets the allowed space, in bytes.</summary>
		[DataMember(Name = "AllowedSpace", EmitDefaultValue = false)]
		public long? AllowedSpace { get; init; }

        /// <summary>Gets the used space, in bytes.</summary>
        [DataMember(Name = "UsedSpace", EmitDefaultValue = false)]
        public long? UsedSpace { get; init; }

        /// <summary>Gets the children used space.</summary>
        [DataMember(Name = "ChildrenUsedSpace", EmitDefaultValue = false)]
        public long? ChildrenUsedSpace { get; init; }

        /// <summary>Initializes a new instance of the <see cref="SupervisionQuota"/> class.</summary>
        public SupervisionQuota(AccountName accountName, long? allowedSpace, long? usedSpace, long? childrenUsedSpace)
        {
            // DataContractSerializer skips this constructor on deserialization, so values arriving
            // from the wire bypass it and only the DataMember setters apply.
            AccountName = accountName;
            // A null quota is omitted from the payload because EmitDefaultValue is false, so
            // readers see a missing field rather than zero; null and zero stay distinct.
            AllowedSpace = allowedSpace;
            UsedSpace = usedSpace;
            ChildrenUsedSpace = childrenUsedSpace;
        }
    }
}
