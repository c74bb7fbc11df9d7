/*
 * Holds a public keyring's algorithm name and key bytes under Serialize and data contract names;
 * unlike the private form, null members are still written out.
 */
using GalrozaOne.Serialization;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Security.Keyrings
{
    [DataContract(Name = "LegacySerializablePublicKeyring")]
    public class LegacySerializablePublicKeyring
    {
        [Serialize("AsymmetricAlgorithm")]
        [DataMember(Name = "AsymmetricAlgorithm")]
        public string AsymmetricAlgorithmName;
        [Serialize("Kpublic")]
        [DataMember(Name = "PublicKey")]
        public byte[] PublicKey;
    }
}
