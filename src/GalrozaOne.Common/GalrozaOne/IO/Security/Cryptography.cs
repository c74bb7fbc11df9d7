using GalrozaOne.IO.Factory;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Utility;
using BlowfishNET;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
#if NET35
#else
using System.Runtime.CompilerServices;
#endif

using static System.FormattableString;

namespace GalrozaOne.IO.Security;

/// <summary>
/// Cryptography utility class
/// </summary>
public static class Cryptography
{
    private static readonly IDictionary<Type, IDictionary<int, int>> _KeyLengthCache = new Dictionary<Type, IDictionary<int, int>>();
    /// <summary>
    /// Computes the specified hash.
    /// </summary>
    /// <param name="hashAlgorithm">The hash algorithm.</param>
    /// <param name="data">The data.</param>
    public static byte[] ComputeHash(string hashAlgorithm, byte[] data)
    {
        return ComputeHash(hashAlgorithm, data, 0, data.Length);
    }

    /// <summary>
    /// Computes the specified hash.
    /// </summary>
    /// <param name="hashAlgorithm">The hash algorithm.</param>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    public static byte[] ComputeHash(string hashAlgorithm, byte[] data, int offset, int count)
    {
        byte[] hash;
        using (var stream = Stream.Null.CreateHashStream(hashAlgorithm, out hash))
            stream.Write(data, offset, count);
        return hash;
    }

    /// <summary>
    /// Encrypts the data using the specified key, using specific cipher name.
    /// </summary>
    /// <param name="cipherName">Name of the cipher.</param>
    /// <param name="cipherMode">Name of the encryption mode.</param>
    /// <param name="cipherPadding">Name of the encryption padding.</param>
    /// <param name="key">The key.</param>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    /// <param name="iv">The iv. If non <c>null</c>, IV will not be derived from the key</param>
    public static byte[] Encrypt(string cipherName, string cipherMode, string cipherPadding, EncryptionKey key, byte[] data, int offset, int count, CryptoTransformCache cryptoTransformCache = null, byte[] iv = null)
    {
        using (var memoryStream = new MemoryStream())
        {
            using (var encryptionStream = memoryStream.CreateEncryptionStream(cipherName, cipherMode, cipherPadding, key, cryptoTransformCache, iv))
                encryptionStream.Write(data, offset, count);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Encrypts the specific data into an existing targetbuffer.
    /// </summary>
    /// <param name="source">The source buffer.</param>
    /// <param name="sourceOffset">The source buffer offset.</param>
    /// <param name="sourceLength">The source buffer length.</param>
    /// <param name="encryptedTarget">The encrypted target buffer.</param>
    /// <param name="targetOffset">The encrypted target buffer offset.</param>
    /// <param name="cipherAlgorithm">Name of the cipher algorithm.</param>
    /// <param name="cipherMode">Name of the cipher mode.</param>
    /// <param name="paddingMode">Name of the padding mode.</param>
    /// <param name="key">The key.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    /// <param name="iv">The iv. If non <c>null</c>, IV will not be derived from the key</param>
    /// <returns></returns>
    public static int Encrypt(byte[] source, int sourceOffset, int sourceLength, byte[] encryptedTarget, int targetOffset, string cipherAlgorithm, string cipherMode, string paddingMode, EncryptionKey key, CryptoTransformCache cryptoTransformCache = null, byte[] iv = null)
    {
        return Encrypt(true, source, sourceOffset, sourceLength, encryptedTarget, targetOffset, cipherAlgorithm, cipherMode, paddingMode, key, cryptoTransformCache, iv);
    }

    private static int Encrypt(bool encrypt, byte[] dataTarget, int dataTargetOffset, int dataTargetLength, byte[] encryptedTarget, int targetOffset, string cryptoAlgorithm, string cipherMode, string paddingMode, EncryptionKey key, CryptoTransformCache cryptoTransformCache, byte[] iv)
    {
        using (var cryptoTransform = cryptoTransformCache.Get(encrypt, cryptoAlgorithm, GetCipherMode(cipherMode), GetPaddingMode(paddingMode), key, iv))
            return Crypt(dataTarget, dataTargetOffset, dataTargetLength, encryptedTarget, targetOffset, cryptoTransform.Value);
    }

    /// <summary>
    /// Encrypts the data using the specified key, using specific cipher name.
    /// </summary>
    /// <param name="cipherName">Name of the cipher.</param>
    /// <param name="cipherMode">Name of the encryption mode.</param>
    /// <param name="cipherPadding">Name of the encryption padding.</param>
    /// <param name="key">The key.</param>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    public static byte[] AutoEncrypt(string cipherName, string cipherMode, string cipherPadding, EncryptionKey key, byte[] data, int offset, int count, CryptoTransformCache cryptoTransformCache = null)
    {
        using (var memoryStream = new MemoryStream())
        {
            using (var encryptionStream = memoryStream.CreateAutoEncryptionStream(cipherName, cipherMode, cipherPadding, key, cryptoTransformCache))
                encryptionStream.Write(data, offset, count);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Decrypts the data using the specified key, using specific algorithm.
    /// </summary>
    /// <param name="cipherName">Name of the cipher.</param>
    /// <param name="cipherMode">Name of th cipher mode.</param>
    /// <param name="cipherPadding">Name of the padding.</param>
    /// <param name="key">The key.</param>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The length.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    /// <param name="iv">The iv. If non <c>null</c>, IV will not be derived from the key</param>
    public static byte[] Decrypt(string cipherName, string cipherMode, string cipherPadding, EncryptionKey key, byte[] data, int offset, int count, CryptoTransformCache cryptoTransformCache = null, byte[] iv = null)
    {
        using (var memoryStream = new MemoryStream(data, offset, count))
        using (var encryptionStream = memoryStream.CreateDecryptionStream(cipherName, cipherMode, cipherPadding, key, cryptoTransformCache, iv))
        using (var workStream = new MemoryStream())
        {
            encryptionStream.Copy(workStream);
            return workStream.ToArray();
        }
    }

    /// <summary>
    /// Decrypts the specific data into an existing targetbuffer.
    /// </summary>
    /// <param name="encryptedSource">The source buffer.</param>
    /// <param name="sourceOffset">The source buffer offset.</param>
    /// <param name="sourceLength">The source buffer length.</param>
    /// <param name="target">The target buffer.</param>
    /// <param name="targetOffset">The target buffer offset.</param>
    /// <param name="cipherAlgorithm">Name of the cipher algorithm.</param>
    /// <param name="cipherMode">Name of the cipher mode.</param>
    /// <param name="paddingMode">Name of the padding mode.</param>
    /// <param name="key">The key.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    /// <returns></returns>
    public static int Decrypt(byte[] encryptedSource, int sourceOffset, int sourceLength, byte[] target, int targetOffset, string cipherAlgorithm, string cipherMode, string paddingMode, EncryptionKey key, CryptoTransformCache cryptoTransformCache = null)
    {
        return Encrypt(false, encryptedSource, sourceOffset, sourceLength, target, targetOffset, cipherAlgorithm, cipherMode, paddingMode, key, cryptoTransformCache, null);
    }

    /// <summary>
    /// Decrypts the data using the specified key, using specific algorithm.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The length.</param>
    /// <param name="cryptoTransformCache">The crypto transform cache.</param>
    public static byte[] AutoDecrypt(EncryptionKeyspan key, byte[] data, int offset, int count, CryptoTransformCache cryptoTransformCache = null)
    {
        using (var memoryStream = new MemoryStream(data, offset, count))
        using (var encryptionStream = memoryStream.CreateAutoDecryptionStream(key, cryptoTransformCache))
        using (var workStream = new MemoryStream())
        {
            encryptionStream.Copy(workStream);
            return workStream.ToArray();
        }
    }

    /// <summary>
    /// Crypts into buffer, using specified transformation.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="sourceOffset">The source offset.</param>
    /// <param name="sourceLength">The source length.</param>
    /// <param name="target">The target.</param>
    /// <param name="targetOffset">The target offset.</param>
    /// <param name="transform">The transform.</param>
    /// <returns>Number of output bytes</returns>
    public static int Crypt(byte[] source, int sourceOffset, int sourceLength, byte[] target, int targetOffset,
        ICryptoTransform transform)
    {
        var targetPosition = 0;
        var sourcePosition = 0;
        var remainingSourceLength = sourceLength;
        while (remainingSourceLength > transform.InputBlockSize)
        {
            var amountToTransform = transform.InputBlockSize;
            if (transform.CanTransformMultipleBlocks)
                amountToTransform = ((remainingSourceLength - 1) / transform.InputBlockSize) * transform.InputBlockSize;
            var amountEncrypted = transform.TransformBlock(source, sourceOffset + sourcePosition, amountToTransform,
                target, targetOffset + targetPosition);
            sourcePosition += amountToTransform;
            remainingSourceLength -= amountToTransform;
            targetPosition += amountEncrypted;
        }

        var lastEncryptedBlock = transform.TransformFinalBlock(source, sourceOffset + sourcePosition, remainingSourceLength);
        Buffer.BlockCopy(lastEncryptedBlock, 0, target, targetOffset + targetPosition, lastEncryptedBlock.Length);
        targetPosition += lastEncryptedBlock.Length;
        return targetPosition;
    }

    /// <summary>
    /// Gets the cipher mode.
    /// </summary>
    /// <param name="encryptionMode">The encryption mode.</param>
    public static CipherMode GetCipherMode(string encryptionMode)
    {
        if (encryptionMode.NoCaseEquals(nameof(CipherMode.ECB)))
            return CipherMode.ECB;
        if (encryptionMode.NoCaseEquals(nameof(CipherMode.CBC)))
            return CipherMode.CBC;
        if (encryptionMode.NoCaseEquals(nameof(CipherMode.CFB)))
            return CipherMode.CFB;
        if (encryptionMode.NoCaseEquals(nameof(CipherMode.CTS)))
            return CipherMode.CTS;
        if (encryptionMode.NoCaseEquals(nameof(CipherMode.OFB)))
            return CipherMode.OFB;
        throw new CryptographicException("unknown cipher mode: " + encryptionMode) { Data = { { "mode", encryptionMode } } };
    }

    /// <summary>
    /// Gets the padding mode.
    /// </summary>
    /// <param name="paddingMode">The encryption mode padding.</param>
    public static PaddingMode GetPaddingMode(string paddingMode)
    {
        if (paddingMode is null)
            return PaddingMode.None;
        if (paddingMode.NoCaseEquals(nameof(PaddingMode.ISO10126)))
            return PaddingMode.ISO10126;
        if (paddingMode.NoCaseEquals(nameof(PaddingMode.PKCS7)))
            return PaddingMode.PKCS7;
        if (paddingMode.NoCaseEquals(nameof(PaddingMode.None)))
            return PaddingMode.None;
        throw new CryptographicException("unknown padding mode: " + paddingMode) { Data = { { "padding", paddingMode } } };
    }

    /// <summary>
    /// Creates the hash algorithm.
    /// </summary>
    /// <param name="algorithm">The hash algorithm name.</param>
    /// <exception cref="CryptographicException">unknown hash</exception>
    internal static HashAlgorithm CreateHashAlgorithm(string algorithm)
    {
        if (algorithm.NoCaseEquals("SHA1"))
            return SHA1.Create();
        if (algorithm.NoCaseEquals("MD5"))
            return MD5.Create();
        if (algorithm.NoCaseEquals("SHA256"))
            return SHA256.Create();
        if (algorithm.NoCaseEquals("SHA512"))
            return SHA512.Create();
        throw new CryptographicException("unknown hash");
    }

    /// <summary>
    /// Creates the symmetric algorithm.
    /// </summary>
    /// <param name="algorithmName">Name of the algorithm.</param>
    /// <exception cref="System.Security.Cryptography.CryptographicException">
    /// Unknown algorithm '" + algorithmName + "'
    /// </exception>
    public static SymmetricAlgorithm CreateSymmetricAlgorithm(this string algorithmName)
    {
        if (algorithmName.NoCaseEquals("AES"))
            return Aes.Create();
        if (algorithmName.NoCaseEquals("Blowfish") || algorithmName.NoCaseEquals("BF"))
            return new BlowfishAlgorithm();
        throw new CryptographicException("Unknown algorithm '" + algorithmName + "'");
    }

    /// <summary>
    /// Adds cryptography transformation on a stream (used for writing)
    /// </summary>
    /// <param name="targetStream">The target stream.</param>
    /// <param name="cryptoTransform">The crypto transform.</param>
    public static Stream CreateCryptoWriter(this Stream targetStream, ICryptoTransform cryptoTransform)
    {
        return new CryptoStream(targetStream, cryptoTransform, CryptoStreamMode.Write);
    }


    /// <summary>
    /// Adds cryptography transformation on a stream (used for reading)
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    /// <param name="cryptoTransform">The crypto transform.</param>
    public static Stream CreateCryptoReader(this Stream sourceStream, ICryptoTransform cryptoTransform)
    {
        if (cryptoTransform is BlowfishAlgorithm)
            return new CryptoReaderStream2(sourceStream, cryptoTransform);
        return new CryptoStream(sourceStream, cryptoTransform, CryptoStreamMode.Read);
    }

    /// <summary>
    /// Gets the key.
    /// </summary>
    /// <param name="symmetricAlgorithm">The symmetric algorithm.</param>
    /// <param name="key">The key.</param>
    public static ImmutableArray<byte> GetKey(this SymmetricAlgorithm symmetricAlgorithm, EncryptionKey key)
    {
        int requestedKeyLength;
        lock (_KeyLengthCache)
        {
            var algorithmType = symmetricAlgorithm.GetType();
            IDictionary<int, int> keyLengthCache;
            if (!_KeyLengthCache.TryGetValue(algorithmType, out keyLengthCache))
                _KeyLengthCache[algorithmType] = keyLengthCache = new Dictionary<int, int>();
            // key length is cached
            int keyLength;
            if (keyLengthCache.TryGetValue(key.Length, out keyLength))
                return GetKey(key, keyLength);

            var legalKeySizes = symmetricAlgorithm.LegalKeySizes;

            // required length (in bits)
            var requiredLength = key.Length * 8;
            // lucky case
            foreach (var legalKeySize in legalKeySizes)
                if (requiredLength >= legalKeySize.MinSize &&
                    requiredLength <= legalKeySize.SkipSize &&
                    (requiredLength - legalKeySize.MinSize) % legalKeySize.SkipSize == 0)
                {
                    keyLengthCache[key.Length] = key.Length;
                    return key.GetKey(key.Length);
                }

            // not so lucky case: try to adapt key sizes
            // sorting along their "distance", smaller first on equal distance
            requestedKeyLength = legalKeySizes
                .SelectMany(a => Sizes(a)
                    .Select(size => new Pair<KeySizes, int>(a, size)))
                    .Select(a => new Pair<Pair<KeySizes, int>, int>(a, Math.Abs(requiredLength - a.Second())))
                    .OrderBy(a => a.Second()).Select(a => a.First().Second()).First() / 8;
            // cache it
            keyLengthCache[key.Length] = requestedKeyLength;
            // and finally, get key
            return GetKey(key, requestedKeyLength);
        }
    }

    private static ImmutableArray<byte> GetKey(EncryptionKey key, int requestedKeyLength)
    {
        var finalKey = key.GetKey(requestedKeyLength);
        return finalKey;
    }

    /// <summary>
    /// Enumerates the sizes.
    /// </summary>
    /// <param name="keySizes">The key sizes.</param>
    private static IEnumerable<int> Sizes(KeySizes keySizes)
    {
        for (var n = keySizes.MinSize; n <= keySizes.MaxSize; n += keySizes.SkipSize)
            yield return n;
    }
}
