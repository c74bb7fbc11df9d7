namespace GalrozaOne.Core.Objects.Security;

/// <summary>
/// The account hierarchy: "acme-john" is a child of "acme" (parts split on single <see cref="Separator"/>),
/// and "acme-john,tom" is a delegate of "acme-john". A server account "server-X" acts for the account X.
/// </summary>
public partial class AccountName
{
    /// <summary>
    /// Gets the parts of the user name (the delegate name left out).
    /// </summary>
    private IEnumerable<string> UserNameParts => string.IsNullOrEmpty(UserName) ? [] : SplitFullName(UserName).Select(UserNamePart);

    /// <summary>
    /// Gets the depth of this account in the hierarchy: the number of parts of its user name, plus one for a delegate.
    /// The root (anonymous) account has depth 0.
    /// </summary>
    public int GetHierarchyDepth() => UserNameParts.Count() + (IsDelegate ? 1 : 0);

    /// <summary>
    /// Gets the ancestors, the nearest first: for a delegate its user, then each shorter user name down to one part.
    /// </summary>
    public IEnumerable<AccountName> GetAncestors()
    {
        var parts = UserNameParts.ToArray();
        if (IsDelegate)
            yield return Create(Domain, UserName, null, Type);
        for (var length = parts.Length - 1; length > 0; length--)
        {
            var userName = string.Join(Separator, parts.Take(length));
            yield return Create(Domain, userName, null, GetAccountType(userName));
        }
    }

    /// <summary>
    /// Gets this account and its ancestors, the nearest first, down to the given depth (1 when null).
    /// </summary>
    /// <param name="minimumDepth">The smallest depth to yield.</param>
    public IEnumerable<AccountName> GetSelfAndAncestors(int? minimumDepth)
        => new[] { this }.Concat(GetAncestors()).Where(a => a.GetHierarchyDepth() >= (minimumDepth ?? 1));

    /// <summary>
    /// Determines whether this account is a strict ancestor of the other, by the parts of the names alone
    /// (the domains must match; the root is the ancestor of every other account).
    /// </summary>
    /// <param name="other">The other account.</param>
    public bool IsRawAncestor(AccountName other)
    {
        if (other is null || !DomainsMatch(Domain, other.Domain) || IsDelegate)
            return false;
        var parts = UserNameParts.ToArray();
        var otherParts = other.UserNameParts.ToArray();
        var otherDepth = otherParts.Length + (other.IsDelegate ? 1 : 0);
        if (parts.Length >= otherDepth || parts.Length > otherParts.Length)
            return false;
        return parts.SequenceEqual(otherParts.Take(parts.Length), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether this account is an ancestor of the other.
    /// </summary>
    public bool IsAncestor(AccountName other) => IsRawAncestor(other);

    /// <summary>
    /// Determines whether this account is the specified account or one of its descendants.
    /// </summary>
    /// <param name="ancestor">The account.</param>
    public bool IsSelfOrDescendant(AccountName ancestor) => this == ancestor || (ancestor is not null && ancestor.IsRawAncestor(this));

    /// <summary>
    /// Gets the account a server account acts for ("server-X" gives X), or this account.
    /// </summary>
    public AccountName AsImpersonableOrSelfAccountName()
    {
        var prefix = $"{ServerAccountName}{Separator}";
        if (Type != AccountType.Server || UserName == null || !UserName.StartsWith(prefix, StringComparison.Ordinal))
            return this;
        var userName = UserName.Substring(prefix.Length);
        return Create(Domain, userName, DelegateName, GetAccountType(userName));
    }

    /// <summary>
    /// Gets the identity a server account acts for, or this account.
    /// </summary>
    public AccountName AsImpersonableOrSelf() => AsImpersonableOrSelfAccountName();
}
