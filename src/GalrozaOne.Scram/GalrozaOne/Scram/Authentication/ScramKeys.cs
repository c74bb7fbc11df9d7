using System.Collections.Immutable;
using System.Runtime.Serialization;

namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// Four keys derived from one password; the server needs only StoredKey and ServerKey to check a
/// proof and sign its reply. DataMember names fix the serialized form, so renaming a property must
/// keep its Name.
/// </summary>
[DataContract(Name = "ScramKeys")]
public class ScramKeys
{
    /// <summary>
    /// Salted password, computed as <see cref="IScramAlgorithms.Hi"/> (<see cref="ScramAuthenticationInformation.Password"/>)
    /// </summary>
    [DataMember(Name = "SaltedPassword")]
    public required ImmutableArray<byte> SaltedPassword { get; init; }

    /// <summary>
    /// Client key, computed as <see cref="IScramAlgorithms.Hmac"/> (<see cref="SaltedPassword"/>, "Client Key")
    /// </summary>
    [DataMember(Name = "ClientKey")]
    public required ImmutableArray<byte> ClientKey { get; init; }

    /// <summary>
    /// Client stored key, computed as <see cref="IScramAlgorithms.Hash"/> (<see cref="ClientKey"/>)
    /// </summary>
    [DataMember(Name = "StoredKey")]
    public required ImmutableArray<byte> StoredKey { get; init; }

    /// <summary>
    /// Server key, computed as <see cref="IScramAlgorithms.Hmac"/> (<see cref="SaltedPassword"/>, "Server Key")
    /// </summary>
    [DataMember(Name = "ServerKey")]
    public required ImmutableArray<byte> ServerKey { get; init; }
}
