/*
 * Holds a serializable compression choice and turns cipher settings into ready-to-use transforms.
 * CreateAlgorithm makes a symmetric algorithm by name and sets its padding and mode from
 * CipherSettings. CreateTransform takes such an algorithm plus KeyedCipherSettings and builds
 * either an encryptor or a decryptor, wrapped in TransformWrapper. The transform gets its mode,
 * padding and block size from the algorithm it is called on.
 */
using System.Linq;
using System.Security.Cryptography;
using GalrozaOne.IO.Security;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

/// <summary>
/// Options serialized with container.
/// </summary>
internal sealed class CompressionSettings
{
    /// <summary>
    /// Gets or sets compression algoirhtm.
    /// </summary>
    [Serialize(Name = "Compression")]
    public string? Compression { get; set; }

    /// <summary>
    /// Sets the compression algorithm.
    /// </summary>
    public void SetCompression(string? compression) => Compression = compression;

    /// <summary>
    /// Gets the compression algorithm.
    /// </summary>
    public string? GetCompression() => Compression;
}

/// <summary>
/// Extensions for encryption.
/// </summary>
internal static class CipherExtensions
{
    internal static SymmetricAlgorithm CreateAlgorithm(this CipherSettings cipherOptions)
    {
        var symmetricAlgorithm = Cryptography.CreateSymmetricAlgorithm(cipherOptions.AlgorithmName);
        symmetricAlgorithm.Padding = cipherOptions.Padding;
        symmetricAlgorithm.Mode = cipherOptions.Mode;
        return symmetricAlgorithm;
    }

    internal static TransformWrapper CreateTransform(this SymmetricAlgorithm symmetricAlgorithm, KeyedCipherSettings options)
    {
        var key = symmetricAlgorithm.GetKey(options.Key).ToArray();
        // Without an IV, a fresh array of zero bytes, one block long, is used; a 128-bit block
        // gives 16 bytes.
        var iv = options.InitializationVector ?? new byte[symmetricAlgorithm.BlockSize / 8];
        ICryptoTransform cryptoTransform = options.IsEncrypting
            ? symmetricAlgorithm.CreateEncryptor(key, BytesUtility.SafeClone(iv))
            : symmetricAlgorithm.CreateDecryptor(key, BytesUtility.SafeClone(iv));
        return new TransformWrapper(cryptoTransform);
    }
}
