namespace GalrozaOne.Security;

/// <summary>
/// Authentication factor type.
/// </summary>
public enum AuthenticationFactorType
{
    /// <summary>
    /// None (disable).
    /// </summary>
    None,

    /// <summary>
    /// SMS (which SMS system?)
    /// </summary>
    SMS,

    /// <summary>
    /// Email (which account or service)
    /// </summary>
    Email,

    /// <summary>
    /// Authenticator (which one?)
    /// </summary>
    Authenticator,
}
