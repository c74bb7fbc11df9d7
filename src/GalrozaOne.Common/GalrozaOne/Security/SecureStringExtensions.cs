using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace GalrozaOne.Security;

/// <summary>
/// <see cref="SecureString"/> extensions.
/// </summary>
public static class SecureStringExtensions
{
    /// <summary>
    /// Gets the clear text of the secure string.
    /// </summary>
    public static string? ToInsecureString(this SecureString? secureString)
    {
        if (secureString is null)
            return null;
        var pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
        try
        {
            return Marshal.PtrToStringUni(pointer, secureString.Length);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(pointer);
        }
    }

    /// <summary>
    /// Gets the UTF-8 bytes of the secure string.
    /// </summary>
    public static byte[] ToUtf8(this SecureString secureString)
    {
        using var reader = new SecureStringReader(secureString);
        return Encoding.UTF8.GetBytes(reader.ExposedString);
    }

    /// <summary>
    /// Compares the contents of two secure strings (two nulls are equal).
    /// </summary>
    public static bool SecureEquals(this SecureString? a, SecureString? b)
    {
        if (a is null || b is null)
            return a is null && b is null;
        if (a.Length != b.Length)
            return false;
        using var readerA = new SecureStringReader(a);
        using var readerB = new SecureStringReader(b);
        return CryptographicOperations.FixedTimeEquals(MemoryMarshal.AsBytes(readerA.ExposedString.AsSpan()), MemoryMarshal.AsBytes(readerB.ExposedString.AsSpan()));
    }
}
