using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

public partial class FragmentFileSystem9
{
    /// <summary>
    /// Sealed storage parameters
    /// </summary>
    [DataContract(Name = "SealedParameters")]
    private sealed class FragmentParameterSet
    {
        /// <summary>
        /// Name encryption algorithm
        /// </summary>
        [DataMember(Name = "NameEncryptionAlgorithm")]
        public string? NameEncryptionAlgorithm;

        /// <summary>
        /// Name encryption cipher mode
        /// </summary>
        [DataMember(Name = "NameEncryptionCipherMode")]
        public string? NameEncryptionCipherMode;

        /// <summary>
        /// Name encryption padding mode
        /// </summary>
        [DataMember(Name = "NameEncryptionPaddingMode")]
        public string? NameEncryptionPaddingMode;

        /// <summary>
        /// Signature algorithm
        /// </summary>
        [DataMember(Name = "SignatureAlgorithm")]
        public string? SignatureAlgorithm;

        /// <summary>
        /// Fragment size
        /// </summary>
        [DataMember(Name = "FragmentSize")]
        public int? FragmentSize;
    }
}
