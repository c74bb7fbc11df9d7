using System.Runtime.Serialization;
using GalrozaOne.Security;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Serialization;

namespace GalrozaOne.Security.Secret;

/// <summary>
/// Encrypted secret that can be decrypted, like <see cref="InSecret"/>,
/// but the data is of the given type and not a bunch of bytes
/// </summary>
/// <typeparam name="TSecret">Type of the secret</typeparam>
[DataContract(Name = nameof(InSecret))]
public class InSecret<TSecret> : InSecret
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InSecret{TSecret}"/> class (deserialization).
    /// </summary>
    public InSecret()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InSecret{TSecret}"/> class.
    /// </summary>
    /// <param name="secret">The secret.</param>
    /// <param name="publicKeyAlgorithm">The public key of the receiver.</param>
    public InSecret(TSecret secret, PublicKeyAlgorithm publicKeyAlgorithm)
        : base(ToBytes(secret), publicKeyAlgorithm)
    {
    }

    /// <summary>
    /// Serializes secret to byte array
    /// </summary>
    /// <param name="secret">The secret.</param>
    /// <returns></returns>
    static byte[] ToBytes(TSecret secret)
    {
        // The initial empty array is always replaced by the stream contents before being returned.
        var data = Array.Empty<byte>();
        using (var stream = new MemoryStream())
        {
            Serializer.Serialize(stream, secret);
            data = stream.ToArray();
        }

        return data;
    }

    /// <summary>
    /// Gets the typed data.
    /// </summary>
    /// <param name="publicKeyAlgorithm">The public key algorithm.</param>
    /// <returns></returns>
    public TSecret GetData(PublicKeyAlgorithm publicKeyAlgorithm)
    {
        TSecret secret;
        // GetRawData decrypts with the given key pair; the plain bytes are then read back as
        // TSecret through the same Serializer used by ToBytes.
        using (var stream = new MemoryStream(GetRawData(publicKeyAlgorithm)))
            secret = Serializer.Deserialize<TSecret>(stream)!;
        return secret;
    }
}
