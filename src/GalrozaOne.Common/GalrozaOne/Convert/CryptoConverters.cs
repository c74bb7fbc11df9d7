namespace GalrozaOne.Convert;

using System.Security;
using GalrozaOne.Security;
using GalrozaOne.Utility;

/// <summary>
/// Crypto converters.
/// </summary>
public static class CryptoConverters
{
    /// <summary>
    /// Secure string to computer serializable string.
    /// </summary>
    public static readonly IPairConverter SecureStringToComputerSerializableString = new InlinePairConverter<SecureString, string>
        (a =>
            a.ProtectToBase32(DataProtectionLevel.LocalComputerUserDefault)
                );

    /// <summary>
    /// Computer serializable to string to secure string.
    /// </summary>
    public static readonly IPairConverter SerializableStringToSecureString =
        new InlinePairConverter<string, SecureString>
        (s =>
            s.UnprotectBase32ToSecureString()
                );

    /// <summary>
    /// Computer serializable secure string when null.
    /// </summary>
    public static readonly IPairConverter[] SecureStringXString =
    {
        SecureStringToComputerSerializableString,
        SerializableStringToSecureString,
    };

    /// <summary>
    /// Secure bytes to computer serializable string.
    /// </summary>
    public static readonly IPairConverter SecureBytesToComputerSerializableString = new InlinePairConverter<SecureBytes, string>
        (a =>
            a.ProtectToBase32(DataProtectionLevel.LocalComputerUserDefault)
                );

    /// <summary>
    /// Computer serializable to string to secure bytes.
    /// </summary>
    public static readonly IPairConverter SerializableStringToSecureBytes =
        new InlinePairConverter<string, SecureBytes>
        (s =>
            s.UnprotectBase32ToSecureBytes()
                );

    /// <summary>
    /// Computer serializable secure bytes when null.
    /// </summary>
    public static readonly IPairConverter[] SecureBytesXString =
    {
        SecureBytesToComputerSerializableString,
        SerializableStringToSecureBytes,
    };
}
