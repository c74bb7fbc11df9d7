using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Serialization;

namespace GalrozaOne.Security.Secret;

/// <summary>
/// Secret sent in: encrypted with the public key of the receiver, who decrypts it with its private key.
/// The data is sealed with a one-time AES-GCM key, which is itself encrypted with the public key.
/// </summary>
[DataContract(Name = nameof(InSecret))]
public class InSecret
{
    private const int KeyLength = 32;
    private const int NonceLength = 12;
    private const int TagLength = 16;

    /// <summary>
    /// Serializer of typed secrets
    /// </summary>
    protected static readonly Serializer Serializer = Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.ASCII);

    /// <summary>
    /// The one-time key, encrypted with the public key.
    /// </summary>
    [DataMember(Name = "Key")]
    public byte[] EncryptedKey { get; set; }

    /// <summary>
    /// Nonce, tag and encrypted data.
    /// </summary>
    [DataMember(Name = "Data")]
    public byte[] EncryptedData { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InSecret"/> class (deserialization).
    /// </summary>
    public InSecret()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InSecret"/> class.
    /// </summary>
    /// <param name="rawData">The raw data.</param>
    /// <param name="publicKeyAlgorithm">The public key of the receiver.</param>
    public InSecret(byte[] rawData, PublicKeyAlgorithm publicKeyAlgorithm)
    {
        var key = RandomNumberGenerator.GetBytes(KeyLength);
        var data = new byte[NonceLength + TagLength + rawData.Length];
        RandomNumberGenerator.Fill(data.AsSpan(0, NonceLength));
        using (var aesGcm = new AesGcm(key, TagLength))
            aesGcm.Encrypt(data.AsSpan(0, NonceLength), rawData, data.AsSpan(NonceLength + TagLength), data.AsSpan(NonceLength, TagLength));
        EncryptedKey = publicKeyAlgorithm.Encrypt(key);
        EncryptedData = data;
        CryptographicOperations.ZeroMemory(key);
    }

    /// <summary>
    /// Decrypts the raw data.
    /// </summary>
    /// <param name="publicKeyAlgorithm">The key pair (with private key).</param>
    public byte[] GetRawData(PublicKeyAlgorithm publicKeyAlgorithm)
    {
        var key = publicKeyAlgorithm.Decrypt(EncryptedKey);
        try
        {
            var raw = new byte[EncryptedData.Length - NonceLength - TagLength];
            using var aesGcm = new AesGcm(key, TagLength);
            aesGcm.Decrypt(EncryptedData.AsSpan(0, NonceLength), EncryptedData.AsSpan(NonceLength + TagLength), EncryptedData.AsSpan(NonceLength, TagLength), raw);
            return raw;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
    }
}
