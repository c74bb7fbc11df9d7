using TimeZoneConverter;

namespace GalrozaOne.Security.Password;

/// <summary>
///     Password strength
/// </summary>
public enum PasswordStrength
{
    /// <summary>
    ///     No password
    /// </summary>
    NoPassword,

    /// <summary>
    ///     Weak
    /// </summary>
    Weak,

    /// <summary>
    ///     Medium
    /// </summary>
    Medium,

    /// <summary>
    ///     Strong
    /// </summary>
    Strong,

    /// <summary>
    ///     Best
    /// </summary>
    Best
}
