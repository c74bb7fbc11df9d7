// Stand-in for the backup server's account database: accounts, their hierarchy and their SCRAM keys, kept on disk
// (one folder per account under <data>/accounts). The server never keeps a password, only the SCRAM keys derived
// from it.
using System.Collections.Immutable;
using System.Security.Cryptography;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Scram.Authentication;
using Newtonsoft.Json;

namespace GalrozaOne.Stubs.BackupServer;

/// <summary>
/// One SCRAM key of an account, for one realm.
/// </summary>
public sealed record StoredScramKey(string Realm, string Algorithm, byte[] Salt, int Iterations, byte[] StoredKey, byte[] ServerKey);

/// <summary>
/// An account as the server holds it.
/// </summary>
public sealed class StoredAccount
{
    public string Name { get; set; } = "";
    public bool Enabled { get; set; } = true;
    public DateTime CreationTimeUtc { get; set; }
    public List<StoredScramKey> Keys { get; set; } = [];
}

/// <summary>
/// The accounts, on disk.
/// </summary>
public sealed class AccountStore
{
    public const string ScramAlgorithm = "SHA-256";
    private const int Iterations = 4096;
    private readonly string _root;
    private readonly object _lock = new();

    public AccountStore(string dataDirectory)
    {
        _root = Path.Combine(dataDirectory, "accounts");
        Directory.CreateDirectory(_root);
    }

    /// <summary>
    /// Gets the folder of an account (its files are below).
    /// </summary>
    public string GetDirectory(string account) => Path.Combine(_root, Uri.EscapeDataString(account));

    private string GetAccountFile(string account) => Path.Combine(GetDirectory(account), "account.json");

    public StoredAccount? TryGet(string? account)
    {
        if (string.IsNullOrEmpty(account))
            return null;
        var file = GetAccountFile(account);
        lock (_lock)
            return File.Exists(file) ? JsonConvert.DeserializeObject<StoredAccount>(File.ReadAllText(file)) : null;
    }

    public IReadOnlyList<string> GetNames()
    {
        lock (_lock)
            return Directory.GetDirectories(_root).Select(d => Uri.UnescapeDataString(Path.GetFileName(d)))
                .Where(n => File.Exists(GetAccountFile(n))).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }

    private void Save(StoredAccount account)
    {
        Directory.CreateDirectory(GetDirectory(account.Name));
        File.WriteAllText(GetAccountFile(account.Name), JsonConvert.SerializeObject(account, Formatting.Indented));
    }

    /// <summary>
    /// Creates an account with the SCRAM key derived from its authentication key; false when it exists.
    /// </summary>
    public bool TryCreate(string account, string realm, byte[] password)
    {
        lock (_lock)
        {
            if (TryGet(account) != null)
                return false;
            Save(new StoredAccount { Name = account, CreationTimeUtc = DateTime.UtcNow, Keys = [CreateKey(realm, password)] });
            return true;
        }
    }

    /// <summary>
    /// Keeps an account's keyrings (serialized by the client, or by this server for an account made with a password)
    /// as its first keyring files.
    /// </summary>
    public void SetKeyrings(string account, string? publicKeyring, string? privateKeyring)
    {
        var keyrings = Path.Combine(GetDirectory(account), "keyrings");
        Directory.CreateDirectory(keyrings);
        if (publicKeyring != null)
            File.WriteAllText(Path.Combine(keyrings, KeyringsSerializer.PublicKeyringFileName), publicKeyring);
        if (privateKeyring != null)
            File.WriteAllText(Path.Combine(keyrings, KeyringsSerializer.PrivateKeyringFileName), privateKeyring);
    }

    /// <summary>
    /// Creates an account with a password as the server does: its SCRAM key, and keyrings (an RSA key and a data key)
    /// whose private one the password opens; false when it exists.
    /// </summary>
    public bool TryCreateWithPassword(string account, string password)
    {
        var key = new AuthenticationKey(password);
        if (!TryCreate(account, key.Realm, key.Password.ToArray()))
            return false;
        var keyrings = new KeyringsPair(key, null);
        SetKeyrings(account, KeyringsSerializer.Default.Serialize(keyrings.PublicKeyring), KeyringsSerializer.Default.Serialize(keyrings.PrivateKeyring));
        return true;
    }

    /// <summary>
    /// Sets the account's key for a realm (replacing the one it had).
    /// </summary>
    public void SetKey(string account, string realm, byte[] password)
    {
        lock (_lock)
        {
            var storedAccount = TryGet(account) ?? throw new KeyNotFoundException(account);
            storedAccount.Keys.RemoveAll(k => k.Realm == realm);
            storedAccount.Keys.Add(CreateKey(realm, password));
            Save(storedAccount);
        }
    }

    /// <summary>
    /// Takes the SCRAM keys that an account's private keyring holds as its keys of their realms: a client that
    /// upgrades its key to a new realm then logs in with it.
    /// </summary>
    public void SetScramKeys(string account, Newtonsoft.Json.Linq.JArray keyringKeys)
    {
        static byte[] Bytes(Newtonsoft.Json.Linq.JToken? bytes) => bytes!.Select(b => (byte)b).ToArray();
        lock (_lock)
        {
            var storedAccount = TryGet(account) ?? throw new KeyNotFoundException(account);
            var keys = keyringKeys.Select(k => new StoredScramKey((string)k["Realm"]!, ScramFactory.Default.GetAlgorithmName((string)k["Algorithm"]!), Bytes(k["Salt"]), (int)k["Iterations"]!,
                Bytes(k["StoredKey"]), Bytes(k["ServerKey"]))).ToList();
            storedAccount.Keys.RemoveAll(k => keys.Any(key => key.Realm == k.Realm));
            storedAccount.Keys.AddRange(keys);
            Save(storedAccount);
        }
    }

    public void SetEnabled(string account, bool enabled)
    {
        lock (_lock)
        {
            var storedAccount = TryGet(account) ?? throw new KeyNotFoundException(account);
            storedAccount.Enabled = enabled;
            Save(storedAccount);
        }
    }

    public void Delete(string account)
    {
        lock (_lock)
        {
            var directory = GetDirectory(account);
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }
    }

    private static StoredScramKey CreateKey(string realm, byte[] password)
    {
        var salt = RandomNumberGenerator.GetBytes(32);
        var keys = ScramFactory.Default.GetAlgorithms(ScramAlgorithm).ComputeKeys(password, salt, Iterations);
        return new StoredScramKey(realm, ScramAlgorithm, salt, Iterations, keys.StoredKey.ToArray(), keys.ServerKey.ToArray());
    }

    /// <summary>
    /// Checks a password against the account's key for a realm (any realm when none is given).
    /// </summary>
    public bool CheckPassword(string account, string? realm, byte[] password)
    {
        var storedAccount = TryGet(account);
        if (storedAccount is not { Enabled: true })
            return false;
        foreach (var key in storedAccount.Keys.Where(k => realm == null || k.Realm == realm))
        {
            var keys = ScramFactory.Default.GetAlgorithms(key.Algorithm).ComputeKeys(password, key.Salt, key.Iterations);
            if (CryptographicOperations.FixedTimeEquals(keys.StoredKey.AsSpan(), key.StoredKey))
                return true;
        }
        return false;
    }

    public ImmutableDictionary<string, IScramAuthenticationInformation> GetScramInformation(string account, string realm)
    {
        var storedAccount = TryGet(account);
        if (storedAccount is not { Enabled: true })
            return ImmutableDictionary<string, IScramAuthenticationInformation>.Empty;
        return storedAccount.Keys.Where(k => k.Realm == realm).ToImmutableDictionary(k => k.Algorithm,
            k => (IScramAuthenticationInformation)new ScramAuthenticationInformation(k.Algorithm, [.. k.Salt], k.Iterations, [.. k.StoredKey], [.. k.ServerKey]));
    }

    public IReadOnlyCollection<string> GetRealms(string account)
        => TryGet(account) is { Enabled: true } storedAccount ? storedAccount.Keys.Select(k => k.Realm).Distinct().ToArray() : [];

    /// <summary>
    /// The account owning a delegate ("user,delegate") or the parent of a descendant ("parent-child"; "--" is a
    /// dash inside a name).
    /// </summary>
    public static string? GetParent(string account)
    {
        var comma = account.IndexOf(',');
        if (comma >= 0)
            return account[..comma];
        for (var index = account.Length - 1; index > 0; index--)
        {
            if (account[index] != '-')
                continue;
            if (account[index - 1] == '-')
            {
                // an escaped dash: skip both
                index--;
                continue;
            }
            return account[..index];
        }
        return null;
    }

    /// <summary>
    /// Whether <paramref name="ancestor"/> is <paramref name="account"/> or one of its ancestors.
    /// </summary>
    public static bool IsSelfOrAncestor(string ancestor, string account)
    {
        for (string? current = account; current != null; current = GetParent(current))
            if (current == ancestor)
                return true;
        return false;
    }
}
