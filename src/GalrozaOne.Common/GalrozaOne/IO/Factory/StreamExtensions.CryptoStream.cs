using System.Security.Cryptography;
using GalrozaOne.Utility;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Security.Cryptography.Authenticated;

namespace GalrozaOne.IO.Factory;

public static partial class StreamExtensions
{
    /// <summary>
    /// Creates an encryption stream.
    /// </summary>
    /// <param name="targetStream">The target stream.</param>
    /// <param name="cipherAlgorithm">The cipher algorithm. Specify null for a clear-text stream that uses the CBC mode and a PKCS7 padding.</param>
    /// <param name="cipherMode">The cipher mode Specify null for a clear-text stream that uses the CBC mode and a PKCS7 padding.</param>
    /// <param name="paddingMode">The cipher padding name. Specify null for a clear-text stream that uses the CBC mode and a PKCS7 padding.</param>
    /// <param name="key">The encryption key.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    /// <param name="iv">The iv.</param>
    /// <returns></returns>
    /// <exception cref="System.Security.Cryptography.CryptographicException">An encryption key must be provided
    /// or
    /// cipherModeName must be null if cipherAlgorithm is null
    /// or
    /// paddingModeName must be null if cipherAlgorithm is null</exception>
    public static Stream CreateEncryptionStream(this Stream targetStream, string? cipherAlgorithm, string? cipherMode, string? paddingMode, EncryptionKey? key, CryptoTransformCache cryptoTransformCache, byte[]? iv = null)
    {
        return CreateCryptoStream(targetStream, true, cipherAlgorithm, cipherMode, paddingMode, key, cryptoTransformCache, iv);
    }

    /// <summary>
    /// Creates an encryption stream.
    /// </summary>
    /// <param name="targetStream">The target stream.</param>
    /// <param name="cipherAlgorithm">The cipher algorithm. Specify null for a clear-text stream that uses the CBC mode and a PKCS7 padding.</param>
    /// <param name="key">The encryption key.</param>
    /// <param name="associatedData">The additional data.</param>
    /// <returns></returns>
    /// <exception cref="System.Security.Cryptography.CryptographicException">An encryption key must be provided
    /// or
    /// cipherModeName must be null if cipherAlgorithm is null
    /// or
    /// paddingModeName must be null if cipherAlgorithm is null</exception>
    public static Stream CreateEncryptionStream(this Stream targetStream, string cipherAlgorithm, EncryptionKey key, byte[]? associatedData = null)
    {
        // Mode, padding and transform cache are left null; the AES-GCM path uses none of them.
        return CreateCryptoStream(targetStream, true, cipherAlgorithm, null, null, key, null, associatedData);
    }

    /// <summary>
    /// Creates a decryption stream.
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    /// <param name="cipherAlgorithm">The cipher algorithm. Specify null for a clear-text stream that uses the CBC mode and a PKCS7 padding.</param>
    /// <param name="cipherMode">The cipher mode Specify null for a clear-text stream that uses the CBC mode and a PKCS7 padding.</param>
    /// <param name="paddingMode">The cipher padding name. Specify null for a clear-text stream that uses the CBC mode and a PKCS7 padding.</param>
    /// <param name="key">The encryption key.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    /// <param name="iv">The iv.</param>
    /// <returns></returns>
    /// <exception cref="System.Security.Cryptography.CryptographicException">An encryption key must be provided
    /// or
    /// cipherModeName must be null if cipherAlgorithm is null
    /// or
    /// paddingModeName must be null if cipherAlgorithm is null</exception>
    public static Stream CreateDecryptionStream(this Stream sourceStream, string? cipherAlgorithm, string? cipherMode, string? paddingMode, EncryptionKey? key, CryptoTransformCache? cryptoTransformCache, byte[]? iv = null)
    {
        return CreateCryptoStream(sourceStream, false, cipherAlgorithm, cipherMode, paddingMode, key, cryptoTransformCache, iv);
    }

    /// <summary>
    /// Creates a decryption stream.
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    /// <param name="cipherAlgorithm">The cipher algorithm. Specify null for a clear-text stream that uses the CBC mode and a PKCS7 padding.</param>
    /// <param name="key">The encryption key.</param>
    /// <param name="associatedData">The additional data.</param>
    /// <returns></returns>
    public static Stream CreateDecryptionStream(this Stream sourceStream, string? cipherAlgorithm, EncryptionKey key, byte[]? associatedData = null)
    {
        return CreateCryptoStream(sourceStream, false, cipherAlgorithm, null, null, key, null, associatedData);
    }

    /// <summary>
    /// Creates the crypto wrapper stream.
    /// </summary>
    private static Stream CreateCryptoStream(Stream stream, bool writeMode, string? cipherAlgorithm, string? cipherModeName, string? paddingModeName, EncryptionKey? key, CryptoTransformCache? cryptoTransformCache, byte[]? associatedData)
    {
        // A null algorithm means no encryption. Mode and padding must then be null too, so that a
        // partly set configuration fails here.
        if (cipherAlgorithm == null)
        {
            if (cipherModeName != null)
                throw new CryptographicException("cipherModeName must be null if cipherAlgorithm is null");
            if (paddingModeName != null)
                throw new CryptographicException("paddingModeName must be null if cipherAlgorithm is null");
            // The input stream itself is returned, not a wrapper, so disposing the result disposes
            // the input.
            return stream;
        }
        // The key is checked only after the clear-text case, so a clear-text stream needs no key.
        if (!key.HasValue)
            throw new CryptographicException("An encryption key must be provided");
        // The AES-GCM name is matched case-insensitively and wins over any mode or padding, which
        // are then ignored.
        if (cipherAlgorithm.NoCaseEquals("AES-GCM"))
            return CreateAesGcmCryptoStream(stream, writeMode, key.Value, associatedData);
        // Classic block ciphers need mode, padding and a transform cache; the IV passed on is
        // the one given in associatedData.
        return CreateSymmetricAlgorithmStream(stream, writeMode, cipherAlgorithm, cipherModeName, paddingModeName!, key.Value, cryptoTransformCache!, associatedData);
    }

    private static Stream CreateAesGcmCryptoStream(Stream target, bool writeMode, EncryptionKey key, byte[]? associatedData)
    {
        // GetKey(32) takes 32 bytes of key material, which selects AES-256.
        var algorithm = new AesGcmAuthenticatedEncryptionAlgorithm(key.GetKey(32).AsSpan());
        // The writer seals the data in blocks of 4 MiB. The reader must be given the same
        // associated data, or authentication of the blocks fails.
        if (writeMode)
            return new AuthenticatedEncryptionCryptoBlockWriterStream(target, algorithm, UnitsUtility.MiB(4), associatedData);

        return new AuthenticatedEncryptionCryptoBlockReaderStream(target, algorithm, associatedData);
    }

    private static Stream CreateSymmetricAlgorithmStream(Stream target, bool writeMode, string cipherAlgorithm, string cipherModeName, string paddingModeName, EncryptionKey key, CryptoTransformCache cryptoTransformCache, byte[]? iv)
    {
        // Mode and padding names are turned into enum values before the cache lookup, because the
        // cache is keyed on enum values.
        var cipherMode = IO.Security.Cryptography.GetCipherMode(cipherModeName);
        var paddingMode = IO.Security.Cryptography.GetPaddingMode(paddingModeName);

        // OFB is not supported in .Net Core 2
        if (cipherMode == CipherMode.OFB)
        {
            // build a dummy crypto stream in CBC
            var cbcTransform = cryptoTransformCache.Get(true, cipherAlgorithm, CipherMode.CBC, PaddingMode.None, key, iv);
            // OFB is built from a CBC transform that always encrypts, with no padding, even in
            // read mode. OFB only ever encrypts blocks to make its keystream, in both directions.
            return new OfbStream(target, cbcTransform.Value, writeMode ? CryptoStreamMode.Write : CryptoStreamMode.Read);
        }
        // The transform direction follows writeMode: true gives an encryptor and false a
        // decryptor.
        var cryptoTransform = cryptoTransformCache.Get(writeMode,
            cipherAlgorithm, cipherMode, paddingMode,
            key, iv);
        var stream = writeMode
            ? IO.Security.Cryptography.CreateCryptoWriter(target, cryptoTransform.Value)
            : new CryptoReaderStream2(target, cryptoTransform.Value);
        // The wrapper is given the cache entry itself rather than only its Value.
        return new CryptoWrapperStream(stream, cryptoTransform);
    }
}
