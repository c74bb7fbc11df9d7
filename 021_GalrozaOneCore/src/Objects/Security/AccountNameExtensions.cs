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
}
