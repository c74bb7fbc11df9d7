using System.Security;
using System.Security.Cryptography;

namespace GalrozaOne.Security.Password;

/// <summary>
/// The next password character category
/// </summary>
public enum PasswordCharCategory
{
    /// <summary>
    /// ASCII uppercase letters: A-Z
    /// </summary>
    AsciiUpperCaseLetter,

    /// <summary>
    /// ASCII lowercase letters: a-z
    /// </summary>
    AsciiLowerCaseLetter,

    /// <summary>
    /// ASCII digits: 0-9
    /// </summary>
    AsciiDigit,

    /// <summary>
    /// ASCII printable special characters.
    /// </summary>
    AsciiSpecial,

    /// <summary>
    /// Unicode character in the BMP.
    /// </summary>
    Unicode,

    /// <summary>
    /// Unicode character outside of the BMP.
    /// </summary>
    UnicodeAlternativePlane,
}
