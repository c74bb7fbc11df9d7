namespace GalrozaOne.Security.Credentials;

/// <summary>
///     Username/Password formats
/// </summary>
public enum CredentialFormat
{
    /// <summary>
    ///     Not specified
    /// </summary>
    None,

    /// <summary>
    ///     user@domain
    /// </summary>
    UserPrincipal,

    /// <summary>
    ///     domain\username
    /// </summary>
    DownLevelLogon
}
