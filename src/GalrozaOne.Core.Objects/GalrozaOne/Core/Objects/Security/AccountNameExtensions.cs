using System.Security.Principal;

namespace GalrozaOne.Core.Objects.Security;

/// <summary>
/// Account names from identities and credentials
/// </summary>
public static class AccountNameExtensions
{
    /// <summary>
    /// Gets the account name of the identity (itself when it is one, else parsed from its qualified name), or null.
    /// </summary>
    /// <param name="identity">The identity or credential.</param>
    public static AccountName? AsAccountName(this IIdentity? identity)
        => identity as AccountName ?? AccountName.FromQualified(identity?.Name);

    /// <summary>
    /// Gets the hierarchy depth of the account the identity names (0 when it names none).
    /// </summary>
    public static int GetHierarchyDepth(this IIdentity? identity) => identity.AsAccountName()?.GetHierarchyDepth() ?? 0;

    /// <summary>
    /// Gets the accounts of the collection that have no ancestor in it.
    /// </summary>
    public static IEnumerable<AccountName> GetTopmostAncestors(this IEnumerable<AccountName> accountNames)
        => new OrderedAccountNames(accountNames).GetTopmostAncestors();
}
