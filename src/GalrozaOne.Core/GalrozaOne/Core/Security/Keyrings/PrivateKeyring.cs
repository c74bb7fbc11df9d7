using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.Security;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Scram;
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Security;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

// ReSharper disable StringLiteralTypo

namespace GalrozaOne.Core.Security.Keyrings;

/// <summary>
/// A private keyring.
/// </summary>
public partial class PrivateKeyring
{
    /// <summary>
    /// The data key minimum length.
    /// </summary>
    public const int DataKeyMinimumLength = 1024;

    private static readonly ISerializer Serializer = new BinarySerializer(false);
    private readonly RSA privateKey;
    private readonly EncryptionKeyspan dataKey;

    private readonly AuthenticationKey password;

    private readonly DateTime? passwordExpiry;

    private readonly IReadOnlyDictionary<string, ScramKey> scramKeys;

    /// <summary>
    /// Initializes a new instance of the <see cref="PrivateKeyring" /> class.
    /// </summary>
    /// <param name="privateKey">The private key.</param>
    /// <param name="dataKey">The data key.</param>
    /// <param name="password">The password.</param>
    /// <param name="passwordExpiry">The password expiry.</param>
    public PrivateKeyring(RSA privateKey, EncryptionKeyspan dataKey, SecureString password, DateTime? passwordExpiry)
    {
        this.privateKey = privateKey;
        this.password = (AuthenticationKey)password;
        this.passwordExpiry = passwordExpiry;
        this.dataKey = dataKey;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PrivateKeyring"/> class.
    /// </summary>
    /// <param name="privateKey">The private key.</param>
    /// <param name="dataKey">The data key.</param>
    /// <param name="password">The password.</param>
    /// <param name="passwordExpiry">The password expiry.</param>
    public PrivateKeyring(RSA privateKey, EncryptionKeyspan dataKey, AuthenticationKey password, DateTime? passwordExpiry)
    {
        this.privateKey = privateKey;
        this.password = password;
        this.passwordExpiry = passwordExpiry;
        this.dataKey = dataKey;
        scramKeys = new Dictionary<string, ScramKey> { { password.Realm, CreateScramKey(password, dataKey) } };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PrivateKeyring"/> class.
    /// </summary>
    /// <param name="privateKey">The private key.</param>
    /// <param name="dataKey">The data key.</param>
    /// <param name="password">The password.</param>
    /// <param name="passwordExpiry">The password expiry.</param>
    /// <param name="scramKeys">The scram keys.</param>
    public PrivateKeyring(RSA privateKey, EncryptionKeyspan dataKey, AuthenticationKey password, DateTime? passwordExpiry, IEnumerable<ScramKey> scramKeys)
    {
        this.privateKey = privateKey;
        this.dataKey = dataKey;
        this.password = password;
        this.passwordExpiry = passwordExpiry;
        this.scramKeys = scramKeys.ToImmutableDictionary(k => k.Realm);
    }

    /// <summary>
    /// Gets the private key.
    /// </summary>
    /// <value>The private key.</value>
    public RSA PrivateKey => privateKey;

    /// <summary>
    /// Gets the data key.
    /// </summary>
    /// <value>The data key.</value>
    public EncryptionKeyspan DataKey => dataKey;

    /// <summary>
    /// Gets the password.
    /// </summary>
    /// <value>The password.</value>
    public AuthenticationKey Password => password;

    /// <summary>
    /// Gets the password expiry.
    /// </summary>
    /// <value>The password expiry.</value>
    public DateTime? PasswordExpiry => passwordExpiry;


    internal IReadOnlyDictionary<string, ScramKey> GetScramKeys() => scramKeys;

    /// <summary>
    /// Gets a value indicating whether this instance has scram keys.
    /// </summary>
    /// <value><c>true</c> if this instance has scram keys; otherwise, <c>false</c>.</value>
    public bool HasScramKeys
        => GetScramKeys()?.Count > 0;

    /// <summary>
    /// Gets the scram authentication information.
    /// </summary>
    /// <value>The scram authentication information.</value>
    public IEnumerable<ScramKey> ScramAuthenticationInformation =>
        GetScramKeys()?.Values ?? [];

    /// <summary>
    /// Initializes a new instance of the <see cref="PrivateKeyring"/> class from its legacy form, opened with the password.
    /// </summary>
    private PrivateKeyring(LegacySerializablePrivateKeyring serialized, SecureString password)
        : this(Deserialize(serialized, password), password)
    {
    }

    private PrivateKeyring((RSA privateKey, byte[] dataKey, DateTime? passwordExpiry) deserialized, SecureString password)
        : this(deserialized.privateKey, deserialized.dataKey, password, deserialized.passwordExpiry)
    {
    }

    /// <summary>
    /// Deserializes a keyring using a password.
    /// </summary>
    /// <param name="serialized">The serialized private key.</param>
    /// <param name="password">The password.</param>
    private static (RSA privateKey, byte[] dataKey, DateTime? passwordExpiry) Deserialize(LegacySerializablePrivateKeyring serialized, SecureString password)
    {
        if (serialized.PrivateKeyXHashP != null)
        {
            var privateKey = DecryptPrivateKey(serialized, password);
            var dataKey = RSAUtility.Decrypt(privateKey, serialized.DataKeyXPublicKey, default);
            return (privateKey, dataKey, serialized.PasswordExpiry);
        }

        var passwordHashBytes = ComputeHash(serialized.PasswordHashName, password)!;
        var dataKeyBytes = DecryptDataKey(serialized.DataKeyXHashP, serialized.BlockAlgorithm, serialized.BlockMode, serialized.BlockPadding, passwordHashBytes);
        return (null, dataKeyBytes, serialized.PasswordExpiry);
    }

    private static byte[] ComputeHash(string algorithm, SecureString password)
    {
        if (password == null)
            return null;
        string hashAlgorithm = algorithm;
        return GalrozaOne.IO.Security.Cryptography.ComputeHash(hashAlgorithm, Encoding.UTF8.GetBytes(password.ToInsecureString()));
    }

    /// <summary>
    /// Serializes the private key to password-encrypted memory, as a binary string.
    /// </summary>
    /// <param name="stream">The serialized stream.</param>
    public void SerializeLegacy(Stream stream)
    {
        var serializable = ExportLegacy();
        Serializer.Serialize(stream, serializable);
    }

    public LegacySerializablePrivateKeyring ExportLegacy()
    {
        var serializable = new LegacySerializablePrivateKeyring
        {
            PasswordHashName = "SHA512",
            BlockAlgorithm = nameof(LegacyBlockAlgorithm.AES),
            BlockMode = nameof(LegacyBlockMode.CBC),
            BlockPadding = nameof(LegacyBlockPadding.PKCS7),
            PasswordExpiry = PasswordExpiry,
        };

        var dataKey = DataKey.ToArray();
        if (PrivateKey != null)
        {
            var passwordHash = EncryptPrivateKey(Password.AsSecureString, "SHA512", "AES", nameof(LegacyBlockMode.CBC), nameof(LegacyBlockPadding.PKCS7));
            serializable.PrivateKeyXHashP = passwordHash;
            serializable.DataKeyXPublicKey = RSAUtility.Encrypt(PrivateKey, dataKey, default);
        }
        else
        {
            var passwordHashBytes = ComputeHash("SHA512", Password.AsSecureString)!;
            serializable.DataKeyXHashP = EncryptDataKey(dataKey, "AES", nameof(LegacyBlockMode.CBC), nameof(LegacyBlockPadding.PKCS7), passwordHashBytes);
        }

        return serializable;
    }

    private byte[] EncryptPrivateKey(SecureString password, string hashAlgorithm, string algorithm, string blockMode, string blockPadding)
    {
        var passwordHashBytes = ComputeHash(hashAlgorithm, password)!;
        var privateKeyBytes = RSASerializer.SerializePrivateKey(PrivateKey);
        return EncryptDataKey(privateKeyBytes, algorithm, blockMode, blockPadding, passwordHashBytes);
    }

    private static byte[] EncryptDataKey(byte[] dataKey, string algorithm, string blockMode, string blockPadding, byte[] passwordHash)
    {
        return GalrozaOne.IO.Security.Cryptography.Encrypt(algorithm, blockMode, blockPadding, (EncryptionKey)passwordHash, dataKey, 0, dataKey.Length, null, null);
    }

    /// <summary>
    /// Deserializes a private key from password-encrypted memory.
    /// </summary>
    /// <param name="stream">The encrypted stream.</param>
    /// <param name="password">The password.</param>
    /// <returns>the private key</returns>
    public static PrivateKeyring DeserializeLegacy(Stream stream, SecureString password)
    {
        var serialized = Serializer.SafeDeserialize<LegacySerializablePrivateKeyring>(stream);
        if (serialized == null)
            return null;
        if (password == null)
            return null;
        return new PrivateKeyring(serialized, password);
    }

    private static RSA DecryptPrivateKey(LegacySerializablePrivateKeyring serialized, SecureString password)
    {
        var passwordHashBytes = ComputeHash(serialized.PasswordHashName, password)!;
        return RSASerializer.DeserializePrivateKey(DecryptDataKey(serialized.PrivateKeyXHashP, serialized.BlockAlgorithm, serialized.BlockMode, serialized.BlockPadding, passwordHashBytes));
    }

    private static byte[] DecryptDataKey(byte[] dataKey, string algorithm, string blockMode, string blockPadding, byte[] hash)
    {
        return GalrozaOne.IO.Security.Cryptography.Decrypt(algorithm, blockMode, blockPadding, (EncryptionKey)hash, dataKey, 0, dataKey.Length, null, null);
    }

    public PrivateKeyring UpgradeScram()
    {
        Dictionary<string, ScramKey> keys = GetScramKeys()?.ToDictionary() ?? new Dictionary<string, ScramKey>();
        if (keys.ContainsKey(Password.Realm))
            return this;
        return With(CreateScramKey(Password, DataKey)!);
    }

    /// <summary>
    /// Returns a new instance with an additional SCRAM key, replacing any key of the same realm.
    /// </summary>
    public PrivateKeyring With(ScramKey scramKey)
    {
        Dictionary<string, ScramKey> keys = GetScramKeys()?.ToDictionary() ?? new Dictionary<string, ScramKey>();
        keys[scramKey.Realm] = scramKey;
        return new PrivateKeyring(PrivateKey, DataKey, Password, PasswordExpiry, keys.Values);
    }

    public static ScramKey CreateScramKey(AuthenticationKey password, EncryptionKeyspan dataKey)
    {
        ScramKey scramKey = password.Realm switch
        {
            "Password" => CreateScramKey(password, RandomNumberGenerator.GetBytes(UnitsUtility.KiB(1)), 300_007, dataKey),
            "AuthKey" => CreateScramKey(password, RandomNumberGenerator.GetBytes(UnitsUtility.KiB(1)), 101, dataKey),
            _ => CreateScramKey(password, RandomNumberGenerator.GetBytes(UnitsUtility.KiB(1)), 300_007, dataKey)
        };
        return scramKey;
    }

    private static ScramKey CreateScramKey(AuthenticationKey password, byte[] salt, int iterations, EncryptionKeyspan dataKey)
    {
        IScramAlgorithms algorithms = ScramFactory.Default.GetAlgorithms("SHA2-512");
        ScramKeys scramKeys = algorithms.ComputeKeys(password.Password.AsSpan(), salt, iterations);

        byte[] dataKeyBytes = dataKey.ToArray();
        DeriveBytesParameters derivation = new("pbkdf2", salt, "SHA2-512", iterations);
        IReadOnlyList<byte> derivedKey = DeriveBytesParametersExtensions.DeriveBytes(derivation, password.Password.AsSpan(), dataKeyBytes.Length);

        return new(
            password.Realm,
            "SHA2-512",
            salt,
            iterations,
            scramKeys.StoredKey,
            scramKeys.ServerKey,
            [.. BytesUtility.Xor(dataKeyBytes, derivedKey)]
        );
    }
}
