using System.Security;

namespace GalrozaOne.Security.Password;

/// <summary>
/// Password strength estimation: entropy bits from the character categories used and the length.
/// </summary>
public static class PasswordUtility
{
    /// <summary>
    /// Gets the estimated entropy bits of the password.
    /// </summary>
    /// <param name="password">The password.</param>
    public static int GetBits(SecureString? password)
    {
        if (password is null || password.Length == 0)
            return 0;
        using var reader = new SecureStringReader(password);
        return GetCharsBits(reader.ExposedString);
    }

    private static int GetCharsBits(IEnumerable<char> password)
    {
        bool upper = false, lower = false, digit = false, special = false, unicode = false;
        foreach (var c in password)
        {
            if (c is >= 'A' and <= 'Z') upper = true;
            else if (c is >= 'a' and <= 'z') lower = true;
            else if (c is >= '0' and <= '9') digit = true;
            else if (c < 128) special = true;
            else unicode = true;
        }
        var alphabet = (upper ? 26 : 0) + (lower ? 26 : 0) + (digit ? 10 : 0) + (special ? 33 : 0) + (unicode ? 100 : 0);
        return (int)Math.Floor(password.Count() * Math.Log2(Math.Max(alphabet, 1)));
    }

    /// <summary>
    /// Gets the password strength, from its entropy bits.
    /// </summary>
    /// <param name="password">The password.</param>
    public static PasswordStrength GetPasswordStrength(SecureString? password)
    {
        var bits = GetBits(password);
        return bits switch
        {
            0 => PasswordStrength.NoPassword,
            < 40 => PasswordStrength.Weak,
            < 60 => PasswordStrength.Medium,
            < 80 => PasswordStrength.Strong,
            _ => PasswordStrength.Best,
        };
    }
}
