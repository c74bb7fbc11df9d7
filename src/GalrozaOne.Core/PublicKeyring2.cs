using GalrozaOne.Security.Pem;
using System.Runtime.Serialization;

/// <summary>
/// The contract name differs from the class name, so serialized data keeps the old name. Renaming
/// the members would break that data.
/// </summary>
[DataContract(Name = "SerializablePublicKeyring")]
internal sealed class PublicKeyring2
{
    [DataMember(Name = "PublicKeyType")]
    public PemPartType PublicKeyType;

    [DataMember(Name = "PublicKey")]
    public byte[] PublicKey;
}
