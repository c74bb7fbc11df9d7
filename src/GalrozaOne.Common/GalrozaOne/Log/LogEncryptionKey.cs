/*
 * Describes a serializable log key: the key bytes plus cipher algorithm, mode and padding names.
 * It wraps streams for encrypted writing and reading. When no key is supplied, the constructor
 * generates random bytes sized to the algorithm's largest legal key. One static transform cache is
 * shared by every instance and passed to all four stream factories. CreateWrite and CreateRead use
 * the auto-encryption helpers with the configured mode and padding. CreateWrite2 and CreateRead2
 * always use OFB with no padding, and each reader takes the same arguments as its writer.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.Security;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

[DataContract(Name = "LogEncryptionKey")]
public class LogEncryptionKey
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LogEncryptionKey" /> class.
    /// </summary>
    public LogEncryptionKey(byte[] key = null, string cipherAlgorithm = "AES", string cipherMode = "CBC",
        string cipherPadding = "PKCS7")
    {
        // The key is derived from the cipherAlgorithm argument, not the property, which is only
        // assigned on the next line.
        Key = GetRandomKeyIfNull(key, cipherAlgorithm);
        CipherAlgorithm = cipherAlgorithm;
        CipherMode = cipherMode;
        CipherPadding = cipherPadding;
    }

    [DataMember(Name = "Key")] public byte[] Key { get; init; }
    [DataMember(Name = "CipherAlgorithm")] public string CipherAlgorithm { get; init; }
    [DataMember(Name = "CipherMode")] public string CipherMode { get; init; }
    [DataMember(Name = "CipherPadding")] public string CipherPadding { get; init; }

    private static byte[] GetRandomKeyIfNull(byte[] key, string cipherAlgorithm)
    {
        if (key != null)
            return key;

        using var symmetricAlgorithm = cipherAlgorithm.CreateSymmetricAlgorithm();
        // Takes the largest legal key size in bits and divides by 8; AES at 256 bits yields 32
        // bytes, and a fallback of 1024 bits yields 128.
        return RandomGenerator.GenerateBytes(symmetricAlgorithm.LegalKeySizes.Select(ks => ks.MaxSize)
            .MaxOrDefault(1024) / 8);
    }

    /// <summary>
    /// Static, so transforms cached by one key instance are visible to all instances.
    /// </summary>
    private static readonly CryptoTransformCache CryptoTransformCache = new();

    public Stream CreateWrite(Stream targetStream)
    {
        return targetStream.CreateAutoEncryptionStream(CipherAlgorithm, CipherMode, CipherPadding,
            Key, CryptoTransformCache);
    }

    public Stream CreateRead(Stream sourceStream)
    {
        return sourceStream.CreateAutoDecryptionStream(Key, CryptoTransformCache);
    }

    public Stream CreateWrite2(Stream targetStream)
    {
        // The CipherMode and CipherPadding properties are ignored here, because OFB and a null
        // padding are passed instead.
        return targetStream.CreateEncryptionStream(CipherAlgorithm, "OFB", null,
            Key, CryptoTransformCache, null);
    }

    public Stream CreateRead2(Stream sourceStream)
    {
        return sourceStream.CreateDecryptionStream(CipherAlgorithm, "OFB", null,
            Key, CryptoTransformCache, null);
    }
}
