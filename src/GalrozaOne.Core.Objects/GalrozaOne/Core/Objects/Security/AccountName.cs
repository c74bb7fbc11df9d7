using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Cache;
using GalrozaOne.Drawing;
using GalrozaOne.Globalization;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using GalrozaOne.Security.Credentials;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Core.Objects.Security;

/// <summary>
/// An account name, that is a unique name
/// </summary>
/// <seealso cref="Credential" />
[DataContract(Name = "AccountName")]
[DebuggerDisplay("Account {QualifiedName}")]
public partial class AccountName : Credential, IFormattable, IComparable, IComparable<AccountName>, ILiteralParameter, ILiteralParameterFactory, ILogStyle
{
    #region Constants
    /// <summary>
    /// The separator
    /// </summary>
    public const char Separator = '-';
    /// <summary>
    /// The separator
    /// </summary>
    public const char DelegateSeparator = ',';
    /// <summary>
    /// Account name for "free" (unlicensed) users
    /// </summary>
    public const string FreeAccountName = "personal";
    /// <summary>
    /// Account name for servers
    /// </summary>
    public const string ServerAccountName = "server";
    #endregion

    #region Constructors
    private AccountName(string domain, string userName, string? delegateName, AccountType type)
    {
        Domain = domain;
        UserName = userName;
        DelegateName = delegateName;
        Type = type;
    }
    #endregion

    private static readonly RgbColor _smokeMint = RgbColor.FromArgb(128, 69, 155, 155);

    #region Sort
    private static readonly IComparer<string> _comparer = FileNameComparer.Default;
    #endregion

    #region Properties
    /// <summary>
    /// Gets the full name display (real name, 'title')
    /// </summary>
    public string FullNameDisplay => FullNamePart(FullNameRanges.LastOrDefault());
    /// <summary>
    /// Gets the company name (legal name)
    /// </summary>
    public string? FullNameCompany => FullNamePart(FullNameRanges.FirstOrDefault());

    /// <summary>
    /// Gets all name parts
    /// </summary>
    public IEnumerable<string> FullNameParts => FullNameRanges.Select(FullNamePart);

    /// <summary>
    /// Determines whether this instance is a delegate account
    /// </summary>
    public bool IsDelegate => DelegateName != null;

    /// <summary>
    /// Gets all full name parts
    /// </summary>
    private IEnumerable<Range> FullNameRanges => SplitFullName(FullName);

    /// <summary>
    /// Gets the fully qualified name.
    /// </summary>
    public string QualifiedName => NetworkCredentialExtensions.GetLogin(FullName, Domain);

    /// <summary>
    /// Gets the domain.
    /// </summary>
    [DataMember(Name = "Domain", EmitDefaultValue = false)]
    public string? Domain { get; init; }

    /// <summary>
    /// Gets the credential name.
    /// This is the same as <see cref="QualifiedName"/>
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public override string Name => QualifiedName;

    /// <summary>
    /// Gets the userName name.
    /// </summary>
    [DataMember(Name = "UserName")]
    public string UserName { get; init; }

    /// <summary>
    /// Gets the delegate name.
    /// User delegate name must be created from server account name,
    /// to give it privileges without registering any key/password
    /// </summary>
    /// <value>
    /// The name of the delegate.
    /// </value>
    [DataMember(Name = "DelegateName", EmitDefaultValue = false)]
    public string? DelegateName { get; init; }

    /// <summary>
    /// Full name, that is "userName" concatenated with delegate name, if any
    /// </summary>
    public string FullName => DelegateName == null ? UserName : UserName + DelegateSeparator + DelegateName;

    /// <summary>
    /// Gets the type of the authentication.
    /// </summary>
    public override string AuthenticationType => "AWS";

    /// <summary>
    /// Gets the type of the account
    /// </summary>
    [DataMember(Name = "Type", EmitDefaultValue = false)]
    public AccountType Type { get; init; }

    /// <summary>
    /// Gets the color
    /// </summary>
    public RgbColor BackgroundColor => _smokeMint;

    #endregion

    #region Utility
    /// <summary>
    /// Builds an anonymous account
    /// To be used as a fallback, outside authenticated context
    /// </summary>
    public static AccountName Anonymous() => Create(null, null, null);

    /// <summary>
    /// Builds an account corresponding to server root (actually impossible to log to)
    /// </summary>
    public static AccountName ServerRoot(string brand) => Create(brand, "", null);

    private string FullNamePart(Range range)
    {
        // The range comes from SplitFullName over the same FullName, so its offsets are within
        // bounds.
        var fullName = FullName;
        var fullNameLength = fullName.Length;
        var start = range.Start.GetOffset(fullNameLength);
        var end = range.End.GetOffset(fullNameLength);
        return fullName[start..end];
    }

    private string UserNamePart(Range range)
    {
        // The range must come from splitting UserName, not FullName, or the offsets may be out of
        // bounds.
        var userName = UserName;
        var userNameLength = userName.Length;
        var start = range.Start.GetOffset(userNameLength);
        var end = range.End.GetOffset(userNameLength);
        return userName[start..end];
    }

    /// <summary>
    /// Prepares the full name to be transmitted and stored somewhere.
    /// Mainly trim and such.
    /// </summary>
    /// <param name="qualifiedName">Name of the full.</param>
    /// <returns></returns>
    public static string? Prepare(string qualifiedName)
    {
        // Null passes straight through; otherwise the name is trimmed and lower-cased with
        // current-culture rules.
        if (qualifiedName == null)
            return null;
        return qualifiedName.Trim().ToLower();
    }

    /// <summary>
    /// Determines whether if a qualified name is valid
    /// </summary>
    /// <param name="qualifiedName">Name of the qualified.</param>
    public static bool IsValid(string qualifiedName) => FromQualified(qualifiedName) != null;

    private static bool IsValidString(string? a)
    {
        // Null or empty counts as valid, so absent optional parts pass.
        if (a.IsNullOrEmpty())
            return true;
        if (!a.All(c => "abcdefghijklmnopqrstuvwxyz0123456789-_.".Contains(c)))
            return false;
        // The first character must be a letter or digit, or the string must begin with ".-", the
        // form the server marker gives child names.
        if (!char.IsLetterOrDigit(a[0]) && !a.StartsWith($".{Separator}"))
            return false;
        // -- is legal, --- is forbidden, ----- is forbidden, etc.
        if (a.Contains($"{Separator}{Separator}{Separator}"))
            return false;
        return true;
    }
    #endregion

    #region Equality
    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    /// <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
            return true;
        if (obj is not AccountName right)
            return false;
        return this == right;
    }

    /// <summary>
    /// Determines whether the specified qualified name is equal to this instance.
    /// </summary>
    /// <param name="qualified">The qualified name to compare with this instance.</param>
    /// <returns>
    /// <c>true</c> if the specified qualified name is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals(string qualified) => string.Equals(QualifiedName, qualified, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode() => DelegateName.GetSafeHashCode() ^ UserName.GetSafeHashCode();

    /// <summary>
    /// Gets name to be used as argument in a command line, for example
    /// </summary>
    /// <returns></returns>
    public string ToLiteralParameter() => NetworkCredentialExtensions.GetLogin(FullName, Domain);

    /// <summary>
    /// Reads an account name back from its literal (<see cref="ToLiteralParameter"/>)
    /// </summary>
    static ILiteralParameter ILiteralParameterFactory.FromLiteral(string literal) => FromQualified(literal)!;

    #endregion

    #region Compare
    /// <summary>
    /// Compares the current instance with another object of the same type and returns an integer that indicates
    /// whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
    /// </summary>
    /// <param name="obj">An object to compare with this instance.</param>
    /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero.
    /// This instance precedes <paramref name="obj"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="obj"/>.
    /// Greater than zero This instance follows <paramref name="obj"/> in the sort order.
    /// </returns>
    public int CompareTo(object obj) => obj is AccountName accountName ? CompareTo(accountName) : 1;

    /// <summary>
    /// Compares the current instance with another object of the same type and returns an integer that indicates
    /// whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
    /// </summary>
    /// <param name="other">An object to compare with this instance.</param>
    /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero.
    /// This instance precedes <paramref name="other"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other"/>.
    /// Greater than zero This instance follows <paramref name="other"/> in the sort order.
    /// </returns>
    public int CompareTo(AccountName other)
    {
        // Names from different domains have no defined order, so this throws instead of returning
        // a value. A null domain matches any domain.
        if (!DomainsMatch(Domain, other.Domain))
            throw new InvalidOperationException("AccountName domains do not match");
        // Comparison goes part by part rather than on the whole string, so a parent sorts directly
        // before its children.
        var n1 = FullNameParts.List();
        var n1Count = n1.Count;
        var n2 = other.FullNameParts.List();
        var n2Count = n2.Count;
        var count = Math.Min(n1Count, n2Count);
        for (var i = 0; i < count; i++)
        {
            var compared = _comparer.Compare(n1[i], n2[i]);
            if (compared != 0)
                return compared;
        }
        // When one name's parts are a prefix of the other's, the name with fewer parts sorts
        // first.
        return n1Count - n2Count;
    }
    #endregion

    #region String Conversion
    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString() => ToString(null, null);

    /// <summary>
    /// Formats the value of the current instance using the specified format.
    /// </summary>
    /// <param name="format">The format to use.-or- A null reference (Nothing in
    /// Visual Basic) to use the default format defined for the type of the <see cref="T:System.IFormattable"></see> implementation.</param>
    /// <param name="formatProvider">The provider to use to format the value.-or- A null reference (Nothing in Visual Basic)
    /// to obtain the numeric format information from the current locale setting of the operating system.</param>
    /// <returns>
    /// The value of the current instance in the specified format.
    /// </returns>
    public string ToString(string format, IFormatProvider formatProvider)
    {
        // A dedicated AccountNameFormatter takes precedence, then a generic ICustomFormatter, then
        // the built-in formats.
        var fd = formatProvider.GetFormat<AccountNameFormatter>();
        var s = fd?.Format(format, this, formatProvider);
        if (s == null)
        {
            s = formatProvider?.AsService<ICustomFormatter>()?.Format(format, this, formatProvider);
            if (s == null)
                s = ToStringInternal(format);
        }
        return s;
    }

    private string? ToStringInternal(string? format)
    {
        // Unknown format strings throw rather than falling back to a default.
        return format switch
        {
            null or "" => FullName,
            "s" => FullNameDisplay,
            "q" => QualifiedName,
            _ => throw new NotSupportedException(),
        };
    }
    #endregion

    #region Operators
    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(AccountName? a, AccountName? b)
    {
        // Two nulls are equal; a null and a non-null are not.
        if (a is null || b is null)
            return a is null == (b is null);
        return DomainsMatch(a.Domain, b.Domain) && a.FullName == b.FullName;
    }

    internal static bool DomainsMatch(string? a, string? b)
    {
        // A missing domain acts as a wildcard. This makes equality non-transitive: "a" equals both
        // "x/a" and "y/a", while those two differ.
        if (a == null || b == null)
            return true;
        return a == b;
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator !=(AccountName? a, AccountName? b) => !(a == b);
    #endregion

    #region Name conversion
    /// <summary>
    /// Parses the qualified name into domain, user name, delegate name and account type
    /// </summary>
    /// <param name="qualifiedName">Name of the qualified.</param>
    protected static (string? domain, string userName, string? delegateName, AccountType type) ParseQualified(string qualifiedName)
    {
        // Invalid input throws here, whereas the Try form reports it through ok.
        var (domain, userName, delegateName, type, ok) = TryParseQualified(qualifiedName);
        if (!ok)
            throw new ArgumentException(nameof(qualifiedName));
        return (domain, userName, delegateName, type);
    }

    /// <summary>
    /// Parses the qualified name into domain, user name, delegate name and account type, and tells whether it is valid
    /// </summary>
    /// <param name="qualifiedName">Name of the qualified.</param>
    protected static (string? domain, string userName, string? delegateName, AccountType type, bool ok) TryParseQualified(string? qualifiedName)
    {
        (string? domain, string userName, string? delegateName, AccountType type, bool ok) r = default;
        // Null parses as valid, giving an anonymous-style result with a null user name.
        // FromQualified filters null out before it gets here.
        if (qualifiedName == null)
            return (null, null, null, AccountType.Regular, true);
        (r.domain, var user, var credentialFormat) = CredentialNameUtility.SplitLogin(qualifiedName.ToLower());
        (r.userName, r.delegateName) = user.SplitHalf(DelegateSeparator);
        r.type = GetAccountType(r.userName);
        // Each part is checked on its own; null or empty domain and delegate parts are accepted.
        r.ok = IsValidString(r.domain) && r.userName != null && IsValidString(r.userName) && IsValidString(r.delegateName);
        return r;
    }

    private static AccountType GetAccountType(string? userName)
    {
        if (string.Equals(userName, FreeAccountName, StringComparison.OrdinalIgnoreCase))
            return AccountType.Free;
        // Only the exact "server" or a name starting with "server-" is a server account, and this
        // check is case-sensitive, unlike the free-account check.
        if (userName != null && (userName == ServerAccountName || userName.StartsWith($"{ServerAccountName}{Separator}")))
            return AccountType.Server;
        return AccountType.Regular;
    }

    /// <summary>
    /// Splits the name on single separators, doubled separators being kept within parts
    /// </summary>
    /// <param name="fullName"></param>
    /// <returns></returns>
    private static IEnumerable<Range> SplitFullName(string fullName)
    {
        // A null or empty name yields no ranges, so FullNameDisplay and FullNameCompany then work
        // on a default range.
        if (fullName.IsNullOrEmpty())
            yield break;
        var start = 0;
        var index = 0;
        while (true)
        {
            // Look for the next single separator from the scan position; index can run ahead of
            // start when a doubled separator was skipped, so a part may span several runs.
            var next = fullName.IndexOf(Separator, index);
            if (next < 0)
            {
                yield return new Range(start, fullName.Length);
                yield break;
            }
            var found = false;
            // Swallow a run of two or more separators so it stays inside the current part. For
            // example "a--b-c" yields "a--b" and "c".
            while (next < fullName.Length - 1 && fullName[next + 1] == Separator)
            {
                next++;
                found = true;
            }
            if (found)
            {
                // Resume scanning after the run while keeping start unchanged, so the escaped run
                // becomes part of the current range.
                index = next + 1;
                continue;
            }
            // A single separator ends the part; the separator itself is excluded from both
            // neighbouring ranges.
            yield return new Range(start, next);
            start = index = next + 1;
        }
    }

    /// <summary>
    /// Splits a server name: the last two dot-separated parts come first, joined by a dot,
    /// then the remaining parts in reverse order
    /// </summary>
    /// <param name="serverName"></param>
    /// <returns></returns>
    private static IEnumerable<string> SplitServerName(string serverName)
    {
        var serverNameParts = serverName.Split(".");
        // A name without dots is returned whole, which also keeps the [^2] index below in range.
        if (serverNameParts.Length == 1)
        {
            yield return serverName;
            yield break;
        }
        // The last two dot parts stay joined as one part. For example "a.b.example.com" yields
        // "example.com", "b", "a".
        yield return $"{serverNameParts[^2]}.{serverNameParts[^1]}";
        foreach (var namePart in Enumerable.Reverse(serverNameParts).Skip(2))
            yield return namePart;
    }

    /// <summary>
    /// </summary>
    /// <param name="domain"></param>
    /// <param name="userName"></param>
    /// <param name="delegateName"></param>
    /// <returns></returns>
    public static AccountName Create(string? domain, string userName, string? delegateName)
    {
        var type = GetAccountType(userName);
        return Create(domain, userName, delegateName, type);
    }

    /// <summary>
    /// </summary>
    /// <param name="domain"></param>
    /// <param name="userName"></param>
    /// <param name="delegateName"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public static AccountName Create(string? domain, string userName, string? delegateName, AccountType type) => _cache.Get((domain, userName, delegateName, type), m => new AccountName(m.domain, m.userName, m.delegateName, m.type));
    private static readonly ICache<(string? domain, string userName, string? delegateName, AccountType type), AccountName> _cache = new MemoryCache<(string? domain, string userName, string? delegateName, AccountType type), AccountName>(UnitsUtility.Minutes(1));

    /// <summary>
    /// Splits the possibly-with-domain userName and returns user + domain
    /// </summary>
    /// <param name="accountAndHost"></param>
    /// <returns></returns>
    public static (string?, string?) GetRawUserNameAndHost(string? accountAndHost)
    {
        if (accountAndHost == null)
            return (null, null);
        // The split is limited to two parts, so only the first '@' separates; any later '@'
        // characters stay in the host.
        var parts = accountAndHost.Split(new[] { '@' }, 2);
        var raw = parts[0];
        var host = parts.Length == 1 ? null : parts[1];
        // A trailing '@' with nothing after it means the local host.
        if (host == "")
            host = "localhost";
        return (raw, host);
    }
    #endregion

    #region AccountName corresponding to user, and server child name
    /// <summary>
    /// Ensures that the domain all domains of this account name are the given one, otherwise fails
    /// </summary>
    /// <param name="domain">The domain.</param>
    /// <returns>The given account, possibly transformed with primary name</returns>
    public AccountName EnsureDomain(string domain)
    {
        // An account without a domain takes on the given one; an account with a different domain
        // is rejected.
        if (Domain == null)
            return Create(domain, UserName, DelegateName, Type);
        if (Domain != domain)
            throw new ArgumentException($"Domain {domain} can not be assigned to {this}");
        return this;
    }

    /// <summary>
    /// Assigns the given domain if this account name has none
    /// </summary>
    /// <param name="domain"></param>
    /// <returns></returns>
    public AccountName WithDomain(string? domain) => Domain == null ? Create(domain, UserName, DelegateName, Type) : this;

    /// <summary>
    /// Removes the domain
    /// </summary>
    /// <returns></returns>
    public AccountName WithoutDomain() => Domain == null ? this : Create(null, UserName, DelegateName, Type);

    /// <summary>
    /// Works as the reverse of <see cref="AccountNameExtensions.AsLocalFullName"/>, sort of
    /// </summary>
    /// <param name="fullName">The full name.</param>
    /// <returns>
    /// The account name
    /// </returns>
    public static AccountName? FromLocalFullName(string? fullName) => FromFullName(null, fullName);

    /// <summary>
    /// Builds an account name from a full name, with the given domain
    /// </summary>
    /// <param name="domain">the domain</param>
    /// <param name="fullName">name from there the name should be extracted</param>
    /// <returns></returns>
    public static AccountName? FromFullName(string? domain, string? fullName)
    {
        if (fullName == null)
            return null;
        // Any domain in the parsed text is ignored in favour of the given domain, and the type is
        // recomputed from the user name.
        var (_, userName, delegateName, _, ok) = TryParseQualified(fullName);
        if (!ok)
            return null;
        return Create(domain, userName, delegateName);
    }

    /// <summary>
    /// Builds an account name from a qualified name
    /// </summary>
    /// <param name="qualifiedName">Name of the qualified.</param>
    /// <returns>The account name, or null if the qualified name is empty or invalid</returns>
    public static AccountName? FromQualified(string? qualifiedName)
    {
        // An empty string is rejected here, although TryParseQualified would accept null.
        if (qualifiedName.IsNullOrEmpty())
            return null;
        var (domain, userName, delegateName, type, ok) = TryParseQualified(qualifiedName);
        if (!ok)
            return null;
        return Create(domain, userName, delegateName, type);
    }

    /// <summary>
    /// Gets the child account name for this account as server
    /// </summary>
    /// <returns></returns>
    public AccountName GetServerChildName() => this.AsImpersonableOrSelf().AsAccountName().GetChild(new[] { ".-" });

    /// <summary>
    /// Gets the child account name for this account as server
    /// </summary>
    /// <param name="serverName">Name of host server.</param>
    /// <returns></returns>
    public AccountName GetServerChildName(string serverName)
    {
        // The dash being escaped; it matches Separator.
        var escapeSeparator = $"{'-'}";
        // The "." part marks where server parts start, and GetServerName looks for it. Dashes
        // inside server parts are doubled so SplitFullName keeps them inside one part rather than
        // splitting on them.
        var parts = GalrozaOne.Utility.EnumerableExtensions.ConcatSingle(".", SplitServerName(serverName).Select(p => p.Replace(escapeSeparator, "--")));
        return this.AsImpersonableOrSelf().AsAccountName().GetChild(parts);
    }

    /// <summary>
    /// Gets the name of the server,
    /// that is the name parts following the "." part, in reverse order, joined by dots
    /// </summary>
    /// <returns></returns>
    public string? GetServerName()
    {
        var full = FullNameParts.Read();
        // Only the first "." part counts; everything after it is taken as server name parts.
        var serverIndex = full.IndexOf(i => i == ".");
        if (serverIndex == null)
            return null;
        var serverParts = full.Skip(serverIndex.Value + 1);
        // Server parts were stored in reverse order with dashes doubled; this reverses them and
        // undoes the doubling.
        return string.Join(".", serverParts.Reverse().Select(p => p.Replace($"{Separator}{Separator}", $"{Separator}")));
    }

    /// <summary>
    /// Builds a child account name, appending the given parts to this user name.
    /// </summary>
    /// <param name="parts">The child name parts.</param>
    /// <returns></returns>
    public AccountName GetChild(IEnumerable<string> parts)
    {
        // Rebuild the user name from its own parts so the child is made from UserName alone; the
        // delegate name is dropped and the child type is always Regular.
        var childParts = SplitFullName(UserName).Select(UserNamePart);
        return Create(Domain, string.Join(Separator, childParts.Concat(parts)), null, AccountType.Regular);
    }
    #endregion
}
