/*
 * Holds a private keyring's algorithm names and key byte arrays as public fields. Each field is
 * mapped under two names, one for the Serialize attribute and one for the data contract, and the
 * two can differ, as with Hash and PasswordHash.
 */
using GalrozaOne.Serialization;
using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Security.Keyrings
{
    [DataContract(Name = "LegacySerializablePrivateKeyring")]
    public class LegacySerializablePrivateKeyring
    {
        /// <summary>
        /// EmitDefaultValue = false on every member makes the data contract serializer leave out
        /// null fields, so an unset PasswordExpiry or byte array is absent from the output rather
        /// than written as null.
        /// </summary>
        [Serialize("Hash")]
        [DataMember(Name = "PasswordHash", EmitDefaultValue = false)]
        public string PasswordHashName;
        [Serialize("BlockAlgorithm")]
        [DataMember(Name = "BlockAlgorithm", EmitDefaultValue = false)]
        public string BlockAlgorithm;
        [Serialize("BlockMode")]
        [DataMember(Name = "BlockMode", EmitDefaultValue = false)]
        public string BlockMode;
        [Serialize("BlockPadding")]
        [DataMember(Name = "BlockPadding", EmitDefaultValue = false)]
        public string BlockPadding;
        [Serialize("Kprivate")]
        [DataMember(Name = "PrivateKeyXHashP", EmitDefaultValue = false)]
        public byte[] PrivateKeyXHashP;
        [Serialize("Kdata")]
        [DataMember(Name = "DataKeyXPublicKey", EmitDefaultValue = false)]
        public byte[] DataKeyXPublicKey;
        [Serialize("Kdata2")]
        [DataMember(Name = "DataKeyXHashP", EmitDefaultValue = false)]
        public byte[] DataKeyXHashP;
        [Serialize("Expiry")]
        [DataMember(Name = "PasswordExpiry", EmitDefaultValue = false)]
        public DateTime? PasswordExpiry;
    }
}
