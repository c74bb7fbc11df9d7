using System;

namespace GalrozaOne.Security.Password;

/// <summary>
///     Password rating flags
/// </summary>
[Flags]
public enum PasswordRatingFlags
{
    /// <summary>
    ///     PGSSI rating
    /// </summary>
    Pgssi = 1
}
