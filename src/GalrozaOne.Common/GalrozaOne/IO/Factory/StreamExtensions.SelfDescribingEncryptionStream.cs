using System.Security.Cryptography;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Serialization;

namespace GalrozaOne.IO.Factory;

public static partial class StreamExtensions
{
    /// <summary>
    /// One serializer is shared by the encryption and compression headers, so both header formats
    /// are written and read the same way.
    /// </summary>
    private static readonly ISerializer Serializer = new BinarySerializer(false);

    /// <summary>
    /// Creates the auto encryption stream.
    /// </summary>
    /// <param name="targetStream">The target stream.</param>
    /// <param name="cipherAlgorithm">The cipher algorithm.</param>
    /// <param name="cipherMode">Name of the cipher mode.</param>
    /// <param name="paddingMode">Name of the padding mode.</param>
    /// <param name="key">The key.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    /// <returns></returns>
    public static Stream CreateAutoEncryptionStream(this Stream targetStream, string cipherAlgorithm, string cipherMode, string paddingMode, EncryptionKey? key, CryptoTransformCache? cryptoTransformCache = null)
    {
        // write the crypto settings to the stream
        var encryptionInformation = new EncryptionInformation
        {
            Algorithm = cipherAlgorithm,
            CipherMode = cipherMode,
            PaddingMode = paddingMode,
            // 0 if null
            KeyOffset = key?.Offset ?? 0,
        };
        // The settings header is written before the encryption stream wraps the target, so it
        // stays in clear text and can be read before any key is chosen.
        Serializer.Serialize(targetStream, encryptionInformation);
        // The header and the stream are built from the same arguments, so what is recorded matches
        // what is written.
        return CreateEncryptionStream(targetStream, cipherAlgorithm, cipherMode, paddingMode, key, cryptoTransformCache!);
    }

    /// <summary>
    /// Creates the auto decryption stream.
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    /// <param name="key">The key.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    public static Stream CreateAutoDecryptionStream(this Stream sourceStream, EncryptionKeyspan key, CryptoTransformCache? cryptoTransformCache = null)
    {
        // The header that was read is discarded; use the other overload to inspect it.
        return CreateAutoDecryptionStream(sourceStream, key, cryptoTransformCache, out _);
    }

    /// <summary>
    /// Creates the auto decryption stream.
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    /// <param name="key">The key.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    /// <param name="encryptionInformation">The encryption information.</param>
    /// <exception cref="CryptographicException">Invalid encryption information</exception>
    public static Stream CreateAutoDecryptionStream(this Stream sourceStream, EncryptionKeyspan? key, CryptoTransformCache? cryptoTransformCache, out EncryptionInformation encryptionInformation)
    {
        // A null result means the header could not be read.
        encryptionInformation = Serializer.SafeDeserialize<EncryptionInformation>(sourceStream)!;
        if (encryptionInformation == null!)
            throw new CryptographicException("Invalid encryption information");
        // KeyOffset picks, within the keyspan, the same key the writer recorded. With no keyspan
        // the key is null, which only works when the header names no algorithm.
        return CreateDecryptionStream(sourceStream, encryptionInformation.Algorithm, encryptionInformation.CipherMode, encryptionInformation.PaddingMode, key?.GetKey(encryptionInformation.KeyOffset), cryptoTransformCache);
    }
}
