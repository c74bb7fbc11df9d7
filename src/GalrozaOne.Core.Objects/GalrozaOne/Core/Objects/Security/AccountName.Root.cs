namespace GalrozaOne.Core.Objects.Security;

public partial class AccountName
{
    /// <summary>
    /// Gets the root of this account's tree: its farthest ancestor of depth 1 ("acme" for "acme-john,tom"),
    /// or this account when it has none.
    /// </summary>
    public AccountName GetRoot() => GetSelfAndAncestors(1).LastOrDefault() ?? this;
}
