/*
 * Builds comparable keys that place a path inside a transaction: the login names the transaction,
 * the token names the path. The path constructor gets the login from CreateToken, usually user, a
 * per-process random key and a safe form of the transaction ID joined by '~', and the token from
 * GetPathKey, hashes of parent and name plus a suffix. Equality and hashing use only those two
 * strings. CreateIdentity reads back the login's first '~' segment, cached per instance by
 * GetIdentity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials;
using GalrozaOne.Utility;

/// <summary>
/// Key of a transaction, made of a login and a token.
/// </summary>
internal sealed class TransactionKey : IEquatable<TransactionKey>
{
    private const string TransactionPrefix = "TransactionFS9:";
    private const char Separator = '~';
    private const string Anonymous = "(anonymous)";
    private const string SafeChars = "()-~_.";

    /// <summary>
    /// Static, so once set every key built in this process shares the same value.
    /// </summary>
    private static string? processKey;
    private IIdentity? identity;
    private readonly string login;
    private readonly string token;

    public TransactionKey(string login, string token)
    {
        this.login = login;
        this.token = token;
    }

    /// <summary>
    /// Key of a path in a transaction: the login names the transaction (user, process and
    /// transaction ID), the token the path (and suffix).
    /// </summary>
    public TransactionKey(EntryPath? entryPath, TransactionSource transactionSource, IdentitySource identitySource, string suffix)
        : this(CreateToken(transactionSource, identitySource), GetPathKey(entryPath, suffix))
    {
    }

    /// <summary>
    /// Gets the random key of this process, created on first use.
    /// </summary>
    private static string GetProcessKey()
    {
        var key = processKey;
        if (key == null)
        {
            // Random per process, so two processes with the same user and transaction ID still
            // produce different logins.
            key = BytesUtility.ToBase32String(RandomGenerator.GenerateBytes(8), false);
            processKey = key;
        }
        return key;
    }

    /// <summary>
    /// A null result, the anonymous case, is not cached and is recomputed on each call.
    /// </summary>
    public IIdentity? GetIdentity() => identity ??= CreateIdentity();

    public string GetLogin() => login;

    public string GetToken() => token;

    /// <summary>
    /// Token "ABC-DEF.x" splits into "ABC" and "DEF.x", so the first part is the parent hash; a
    /// null-path token "_" yields "_".
    /// </summary>
    private string[] SplitToken() => GetToken().Split('-', StringSplitOptions.None);

    public string GetFirstTokenPart() => SplitToken()[0];

    public EntryPath GetEntryPath() => EntryPath.Relative(GetLogin(), new[] { GetToken() });

    private IIdentity? CreateIdentity() => CreateIdentity(GetLogin());

    /// <summary>
    /// Creates the identity from a login, or null for the anonymous login.
    /// </summary>
    public static IIdentity? CreateIdentity(string login)
    {
        // Login "bob~K~tx1" gives name "bob"; a login taken from a prefixed transaction ID is
        // split the same way.
        var name = login.Split(Separator, StringSplitOptions.None)[0];
        if (name == Anonymous)
            return null;
        return new GenericIdentity(name);
    }

    private static string GetPathKey(EntryPath? path, string suffix)
    {
        // A null path drops the suffix entirely.
        if (path == null)
            return "_";
        return GetPathHash(path) + suffix;
    }

    public static string ToTransactionId(string id) => TransactionPrefix + id;

    public static bool TryParseTransactionId(string id, out string transactionId)
    {
        if (!id.StartsWith(TransactionPrefix))
        {
            transactionId = id;
            return false;
        }
        // "TransactionFS9:abc" gives "abc"; an unprefixed ID is returned unchanged with false.
        transactionId = id.Substring(TransactionPrefix.Length);
        return true;
    }

    private static string CreateToken(TransactionSource transactionSource, IdentitySource identitySource)
    {
        var id = transactionSource.NonNull().ID;
        // A prefixed ID becomes the whole login, without user or process key, so the same ID
        // yields the same login in any process.
        if (TryParseTransactionId(id, out var transactionId))
            return transactionId;
        var safeId = GetSafeId(id);
        var currentIdentity = identitySource.GetIdentity();
        // Uses the second item of the split login name, falling back to the anonymous marker.
        var currentLogin = currentIdentity == null ? null : CredentialNameUtility.SplitLogin(currentIdentity.Name).Item2;
        currentLogin ??= Anonymous;
        // For example "bob~K~tx1", where K is the process key.
        return $"{currentLogin}{Separator}{GetProcessKey()}{Separator}{safeId}";
    }

    public override string ToString() => GetLogin() + ":" + GetToken();

    public bool Equals(TransactionKey? other)
    {
        if (other == null)
            return false;
        return GetLogin() == other.GetLogin() && GetToken() == other.GetToken();
    }

    public override bool Equals(object? obj) => Equals(obj as TransactionKey);

    /// <summary>
    /// Built from the same two strings Equals compares, so equal keys hash equally.
    /// </summary>
    public override int GetHashCode() => GetLogin().GetHashCode() ^ GetToken().GetHashCode();

    private static string ComputeHash(IEnumerable<string> parts)
    {
        using var sha1 = SHA1.Create();
        // The separator is the two characters backslash and zero, not a NUL character; parts "a"
        // and "b" become "a\0b".
        var bytes = Encoding.UTF8.GetBytes(string.Join("\\0", parts));
        sha1.TransformFinalBlock(bytes, 0, bytes.Length);
        return BytesUtility.ToBase32String(sha1.Hash!, false);
    }

    private static string ComputeHash(string value) => ComputeHash(value.ToSingleton());

    /// <summary>
    /// Keeps the ID when all its characters are safe, hashes it otherwise.
    /// </summary>
    private static string GetSafeId(string id)
    {
        // "tx-1.2" is kept as is; "tx/1" contains '/' and is replaced by its SHA-1 hash in base32.
        if (id.All(c => char.IsLetterOrDigit(c) || SafeChars.Contains(c)))
            return id;
        return ComputeHash(id);
    }

    private static string GetPathHash(EntryPath? parent, string? name)
    {
        var nameHash = name != null ? ComputeHash(name) : "";
        var parentHash = parent != null ? ComputeHash(parent.Parts) : "";
        // Parent and name give "P-N"; a null parent gives "-N" and a null name "P-".
        return parentHash + "-" + nameHash;
    }

    private static string GetPathHash(EntryPath? path)
    {
        if (path == null)
            return "";
        return GetPathHash(path.GetParent(), path.Name);
    }
}
