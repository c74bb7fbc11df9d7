using System.IO;
using System.Security.Cryptography;
using GalrozaOne.IO.Security;
using GalrozaOne.Security;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Security.Keyrings;

/// <summary>
/// An public keyring, usually deserialized from a stream.
/// </summary>
public class PublicKeyring
{
    /// <summary>
    /// One serializer instance is shared by every legacy read and write, so both directions always
    /// use the same settings.
    /// </summary>
    private static readonly ISerializer Serializer = new BinarySerializer(false);

    /// <summary>
    /// Initializes a new instance of the <see cref="PublicKeyring"/> class.
    /// </summary>
    /// <param name="publicKey">The public key.</param>
    public PublicKeyring(RSA publicKey)
    {
        PublicKey = publicKey;
        // A key passed in directly is always labelled RSA. The legacy constructor runs this first
        // and then replaces the label.
        AsymmetricAlgorithmName = "RSA";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PublicKeyring"/> class.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    public PublicKeyring(LegacySerializablePublicKeyring parameters)
        : this(parameters.PublicKey != null ? RSASerializer.DeserializePublicKey(parameters.PublicKey) : null)
    {
        // This runs after the chained constructor, so the stored name replaces the RSA default,
        // even when the stored name is null.
        AsymmetricAlgorithmName = parameters.AsymmetricAlgorithmName;
    }

    /// <summary>
    /// Gets the name of the asymmetric algorithm.
    /// </summary>
    /// <value>
    /// Name of the asymmetric algorithm.
    /// </value>
    public string AsymmetricAlgorithmName { get; }

    /// <summary>
    /// Gets the public key.
    /// </summary>
    /// <value>The public key.</value>
    public RSA PublicKey { get; }

    /// <summary>
    /// Serializes the public keyring as a legacy plain RSA public key.
    /// </summary>
    /// <param name="stream">The stream.</param>
    public void SerializeLegacy(Stream stream)
    {
        var serializable = ExportLegacy();
        Serializer.Serialize(stream, serializable);
    }

    /// <summary>
    /// exports the public key as serializable legacy.
    /// </summary>
    /// <returns></returns>
    public LegacySerializablePublicKeyring ExportLegacy()
    {
        // A missing key exports as null rather than failing. This mirrors the legacy constructor,
        // so a keyring without a key round-trips as one without a key.
        var serializable = new LegacySerializablePublicKeyring
        {
            AsymmetricAlgorithmName = AsymmetricAlgorithmName,
            PublicKey = PublicKey != null ? RSASerializer.SerializePublicKey(PublicKey) : null,
        };
        return serializable;
    }

    /// <summary>
    /// Deserializes a public keyring from a stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns>new instance</returns>
    public static PublicKeyring DeserializeLegacy(Stream stream)
        => new(Serializer.SafeDeserialize<LegacySerializablePublicKeyring>(stream));
}
