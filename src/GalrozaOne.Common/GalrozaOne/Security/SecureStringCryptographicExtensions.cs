using System.Security;

namespace GalrozaOne.Security;

/// <summary>
/// SecureString extensions
/// </summary>
public static class SecureStringCryptographicExtensions
{
    /// <summary>
    /// Protects the given secure string to byte arrays
    /// </summary>
    /// <param name="s">The string.</param>
    /// <param name="level">The level.</param>
    /// <param name="dataKey">key for static protection interop, should be <c>null</c> for most cases</param>
    /// <returns></returns>
    public static byte[]?  ProtectToBytes(this SecureString s, DataProtectionLevel level = DataProtectionLevel.CryptographicProtection, IO.Security.Key.EncryptionKeyspan? dataKey = null)
    {
        // Null input gives null output, matching the SecureBytes overload.
        if (s is null)
            return null;
        byte[]? protectedBytes = null;
        // The secret is exposed as a plain string only while the reader is alive; it is turned
        // into UTF-8 bytes inside the block, so both are disposed after Protect.
        using (var ssr = new SecureStringReader(s))
        using (var ub = new UnprotectedBlock(System.Text.Encoding.UTF8.GetBytes(ssr.ExposedString)))
            protectedBytes = ub.Protect(level, dataKey);
        return protectedBytes;
    }

    /// <summary>
    /// Protects the specified string and converts it to a Base32.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <param name="level">The level.</param>
    /// <returns></returns>
    public static string? ProtectToBase32(this SecureString s, DataProtectionLevel level = DataProtectionLevel.CryptographicProtection)
    {
        // Base32 is applied only to a non-null packet, so a null secret yields null rather than an
        // empty string.
        var packet = ProtectToBytes(s, level);
        return packet is null ? null : Base32.Encode(packet);
    }
}
