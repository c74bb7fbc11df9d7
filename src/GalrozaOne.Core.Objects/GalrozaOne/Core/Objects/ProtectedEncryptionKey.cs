using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Security.Cryptography.Symmetric;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace GalrozaOne.Core.Objects;

/// <summary>
/// Protected File Encryption Key
/// </summary>
[DataContract(Name = "ProtectedEncryptionKey")]
public partial class ProtectedEncryptionKey
{
    /// <summary>
    /// The value name under which the key entries hold the key (the default value of an entry)
    /// </summary>
    private const string DefaultKey = "";

    /// <summary>
    /// Gets the name of the account.
    /// </summary>
    /// <value>
    /// The name of the account.
    /// </value>
    [DataMember(Name = "TargetAccountName")]
    public AccountName AccountName { get; init; } = default!;

    /// <summary>
    /// The key, protected with the public key of the certificate readonly store
    /// </summary>
    [DataMember(Name = nameof(ProtectedKey))]
    public byte[] ProtectedKey { get; init; } = default!;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectedEncryptionKey"/> class.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="publicKey">The write key.</param>
    public ProtectedEncryptionKey(byte[] key, AccountName accountName, PublicKeyAlgorithm publicKey)
    {
        AccountName = accountName;
        // Only the encrypted form is kept. The plain key is never stored on the instance.
        ProtectedKey = publicKey.Encrypt(key);
    }

    /// <summary>
    /// Tries to read the key.
    /// This operation may throw.
    /// </summary>
    /// <param name="privateKey">The private key.</param>
    /// <returns></returns>
    public byte[]? TryDecrypt(PublicKeyAlgorithm privateKey)
    {
        // Only CryptographicException is turned into null. Any other exception from Decrypt still
        // reaches the caller.
        try
        {
            return privateKey.Decrypt(ProtectedKey);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the key for specified user.
    /// </summary>
    /// <param name="transferAssessments">The transfer assessments.</param>
    /// <param name="credential">The credential.</param>
    /// <returns></returns>
    public static LogEncryptionKey? GetKey(IEnumerable<Log9Entry> transferAssessments, PrivateKeyCredential credential)
        => GetKey(transferAssessments.ToArray(), credential, false, out _);

    /// <summary>
    /// Pulls the key for specified user.
    /// </summary>
    /// <param name="transferAssessments">The transfer assessments.</param>
    /// <param name="credential">The credential.</param>
    /// <param name="knownAccounts">The known accounts.</param>
    /// <returns></returns>
    public static LogEncryptionKey? PullKey(ICollection<Log9Entry> transferAssessments, PrivateKeyCredential credential, out AccountName[] knownAccounts)
        => GetKey(transferAssessments, credential, true, out knownAccounts);

    /// <summary>
    /// Shared by GetKey and PullKey. When pull is true, the matching key entries are taken out of
    /// the collection, so the caller's collection changes. knownAccounts lists every account that
    /// has a readable key entry, even if this credential cannot decrypt its own.
    /// </summary>
    private static LogEncryptionKey? GetKey(ICollection<Log9Entry> entries, PrivateKeyCredential credential, bool pull, out AccountName[] knownAccounts)
    {
        // Only transfer-assessment encryption-key events can hold a protected key; other entries
        // are ignored.
        var keyEntries = entries.OfType(CoreEvent9.TransferAssessmentEncryptionKey);
        if (pull)
            keyEntries = keyEntries.PullFrom(entries);

        // Keys are matched by account name, so the credential must map to the same name the key
        // was stored under.
        var accountName = credential.AsAccountName();
        var keys = keyEntries
            .Select(e => e.TryGet<SerializedValue<ProtectedEncryptionKey>>(DefaultKey))
            .WhereNonNull()
            .Select(e => e.Value)
            .ToImmutableArray();
        // Entries with no serialized key under DefaultKey have already been dropped by
        // WhereNonNull, so they do not appear here.
        knownAccounts = keys.Select(k => k.AccountName).ToArray();
        // If one account has several key entries, only the first is tried. No match and a failed
        // decryption both end as null.
        var key = keys.FirstOrDefault(k => k.AccountName == accountName)?
            .TryDecrypt(credential.PublicKeyAlgorithm);
        if (key == null)
            return null;
        // The algorithm, mode and padding are fixed, so every stored key must have been made for
        // this AES/CBC/PKCS7 setup.
        return new LogEncryptionKey(key, "AES", "CBC", "PKCS7");
    }
}
