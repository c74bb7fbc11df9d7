namespace GalrozaOne.Security;

/// <summary>
/// Secure bytes extensions
/// </summary>
public static class SecureBytesCryptographicExtensions
{
    /// <summary>
    /// Protects the given secure string to byte arrays
    /// </summary>
    /// <param name="s">The string.</param>
    /// <param name="level">The level.</param>
    /// <param name="dataKey">key for static protection interop, should be <c>null</c> for most cases</param>
    /// <returns></returns>
    public static byte[] ProtectToBytes(this SecureBytes s, DataProtectionLevel level = DataProtectionLevel.CryptographicProtection, IO.Security.Key.EncryptionKeyspan dataKey = null)
    {
        // A null input gives a null result rather than an exception, so callers must check for
        // null.
        if (s is null)
            return null;

        // The UnprotectedBlock is disposed when the method returns, after Protect has produced the
        // encrypted bytes.
        using var ub = new UnprotectedBlock(s.ToArray());
        return ub.Protect(level, dataKey);
    }

    /// <summary>
    /// Protects the specified string and converts it to a Base32.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <param name="level">The level.</param>
    /// <returns></returns>
    public static string ProtectToBase32(this SecureBytes s, DataProtectionLevel level = DataProtectionLevel.CryptographicProtection)
    {
        // No data key is passed here, so only the default protection without static interop is
        // used.
        var packet = ProtectToBytes(s, level);
        return packet is null ? null : Base32.Encode(packet);
    }
}
