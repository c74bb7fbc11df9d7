namespace GalrozaOne.Core.Objects.Security;

/// <summary>
/// Account type
/// </summary>
public enum AccountType
{
    /// <summary>
    /// Regular
    /// </summary>
    Regular,
    /// <summary>
    /// Free (hosted, unmanaged, evaluation)
    /// </summary>
    Free,
    /// <summary>
    /// Server
    /// </summary>
    Server,

    /// <summary>
    /// An application account (acts on behalf of other accounts).
    /// </summary>
    Application,

    /// <summary>
    /// A core account (the root of an account tree).
    /// </summary>
    Core,

    /// <summary>
    /// A roaming user account.
    /// </summary>
    RoamingUser,
}
