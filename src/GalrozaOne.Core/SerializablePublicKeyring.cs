using GalrozaOne.Security.Pem;
using System.Runtime.Serialization;

/// <summary>
/// The contract and member names are fixed, so serialized data keeps them. Renaming the members
/// would break that data.
/// </summary>
[DataContract(Name = "SerializablePublicKeyring")]
internal sealed class SerializablePublicKeyring
{
    [DataMember(Name = "PublicKeyType")]
    public PemPartType PublicKeyType;

    [DataMember(Name = "PublicKey")]
    public byte[] PublicKey;
}
