using System;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Lock descriptor
    /// </summary>
    [DataContract]
    public class Lock
    {
        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        [DataMember(Name = "Account")]
        public AccountName AccountName { get; set; }

        /// <summary>
        /// Gets or sets the origin.
        /// </summary>
        [DataMember(Name = "Origin")]
        public LockOrigin Origin { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        [DataMember(Name = "CreationDate")]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the expiry date.
        /// </summary>
        [DataMember(Name = "ExpiryDate", EmitDefaultValue = false)]
        public DateTimeOffset? ExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets the Process ID.
        /// </summary>
        [DataMember(Name = "ProcessID", EmitDefaultValue = false)]
        public int? ProcessID { get; set; }
    }
}
