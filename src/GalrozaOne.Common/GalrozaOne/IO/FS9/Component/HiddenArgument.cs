using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using GalrozaOne.IO.Security;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// Wraps an FS9 hidden argument, that has been "encrypted" and keeps information about clear text
/// </summary>
/// <seealso cref="GalrozaOne.Utility.ILiteralParameter" />
public class HiddenArgument : ILiteralParameter
{
    private readonly string _literalValue;
    private readonly string _encryptedValue;

    private static readonly byte[] Password =
        Enumerable.Range(192, 16).Select(i => (byte)i).ToArray() // 192-207 Password is not secure at all, but the only way to exchange them
        ;

    /// <summary>
    /// Initializes a new instance of the <see cref="HiddenArgument"/> class.
    /// </summary>
    /// <param name="unprotectedValue">The unprotected value.</param>
    /// <param name="protectedValue">The protected value.</param>
    private HiddenArgument(string unprotectedValue, string protectedValue)
    {
        _literalValue = unprotectedValue;
        _encryptedValue = protectedValue;
    }

    /// <summary>
    /// Initializes a protected argument from "protected" value
    /// </summary>
    /// <param name="protectedValue">The protected value.</param>
    /// <param name="context"></param>
    [UsedImplicitly]
    protected HiddenArgument(string protectedValue, StreamingContext context)
    {
        _encryptedValue = protectedValue;
        _literalValue = GetLiteralValue(protectedValue, GalrozaOne.Time.Now.DateTimeUtc);
    }

    /// <summary>
    /// Gets the "unprotected" value.
    /// </summary>
    /// <value>The "unprotected" value.</value>
    public string UnprotectedValue => _literalValue;

    /// <summary>
    /// Gets the "protected" value.
    /// </summary>
    /// <value>The "protected" value.</value>
    public string ProtectedValue => _encryptedValue;

    /// <summary>
    /// Initializes a protected argument from "unprotected" value
    /// </summary>
    /// <param name="unprotectedValue">The unprotected value.</param>
    /// <param name="utcNow">Current date/time in UTC, or null to use now</param>
    /// <param name="version">Version of the "protected"</param>
    /// <returns></returns>
    public static HiddenArgument FromUnprotected(string unprotectedValue, DateTime? utcNow = default, char version = '1')
        => new HiddenArgument(unprotectedValue, GetProtectedValue(unprotectedValue, utcNow ?? GalrozaOne.Time.Now.DateTimeUtc, version));

    /// <summary>
    /// Initializes a protected argument from "protected" value
    /// </summary>
    /// <param name="protectedValue">The protected value.</param>
    /// <param name="utcNow">Current date/time in UTC, or null to use now</param>
    /// <returns></returns>
    public static HiddenArgument FromProtected(string protectedValue, DateTime? utcNow = default)
        => new HiddenArgument(GetLiteralValue(protectedValue, utcNow ?? GalrozaOne.Time.Now.DateTimeUtc), protectedValue);

    /// <summary>
    /// To be provided to the literal parameter
    /// </summary>
    /// <returns></returns>
    public string ToLiteralParameter()
        => ProtectedValue;

    /// <summary>
    /// Gets the protected value.
    /// </summary>
    /// <param name="clearValue">The clear value.</param>
    /// <param name="utcNow">The UTC now (if not first use).</param>
    /// <param name="version">The version.</param>
    /// <returns>System.String.</returns>
    /// <exception cref="System.ArgumentException">Unsupported protection version {version} - version</exception>
    private static string GetProtectedValue(string clearValue, DateTime utcNow, char version)
        => version switch
        {
            '-' => "-" + clearValue,
            '1' => GetProtectedValue1(clearValue, utcNow),
            '2' => GetProtectedValue2(clearValue, utcNow),
            _ => throw new ArgumentException($"Unsupported protection version {version}", nameof(version)) { Data = { { "Version", version } } },
        };

    /// <summary>
    /// Gets the protected value 1 (=AES CBC).
    /// </summary>
    /// <param name="clearValue">The clear value.</param>
    /// <param name="utcNow">The UTC now (if not first use).</param>
    /// <returns>System.String.</returns>
    private static string GetProtectedValue1(string clearValue, DateTime utcNow)
    {
        var key = (EncryptionKey)Password;
        var yyyyMMddHHmmss = utcNow.ToString("yyyyMMddHHmmss");
        var clearBytes = EncodingUtility.GetSafeEncoding("utf-8").GetBytes(yyyyMMddHHmmss + clearValue).ToList();
        while (clearBytes.Count % 16 != 0)
            clearBytes.Add((byte)0);
        var iv = RandomNumberGenerator.GetBytes(16);
        var cipherBytes = Cryptography.Encrypt("AES", "CBC", "PKCS7", key, [.. clearBytes], 0, clearBytes.Count, iv: iv);
        return '1' + BytesUtility.ToBase64String([.. iv, .. cipherBytes]);
    }

    /// <summary>
    /// Gets the protected value 2 (=XOR)
    /// </summary>
    /// <param name="clearValue">The clear value.</param>
    /// <param name="utcNow">The UTC now (if not first use).</param>
    /// <returns>System.String.</returns>
    private static string GetProtectedValue2(string clearValue, DateTime utcNow)
    {
        var yyyyMMddHHmmss = utcNow.ToString("yyyyMMddHHmmss");
        var clearBytes = EncodingUtility.GetSafeEncoding("utf-8").GetBytes(yyyyMMddHHmmss + clearValue);
        var iv = RandomNumberGenerator.GetBytes(clearBytes.Length);
        Xor(clearBytes, iv);
        Xor(iv, Password);
        return '2' + BytesUtility.ToBase64String([.. iv, .. clearBytes]);
    }

    /// <summary>
    /// Xors buffers
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    private static void Xor(byte[] x, byte[] y)
    {
        for (var i = 0; i < x.Length; i++)
            x[i] ^= y[i % y.Length];
    }

    /// <summary>
    /// Gets the literal value.
    /// </summary>
    /// <param name="protectedValue">The protected value.</param>
    /// <param name="utcNow">The UTC now (if not first use).</param>
    /// <returns>System.String.</returns>
    /// <exception cref="System.FormatException">Invalid format exception</exception>
    private static string GetLiteralValue(string protectedValue, DateTime utcNow)
    {
        if (protectedValue.StartsWith("-"))
            return protectedValue[1..];
        if (protectedValue.StartsWith("1"))
            return GetLiteralValue1(protectedValue[1..], utcNow);
        if (protectedValue.StartsWith('2'))
            return GetLiteralValue2(protectedValue[1..], utcNow);
        throw new FormatException("Invalid format exception");
    }

    /// <summary>
    /// Gets the literal value 1.
    /// </summary>
    /// <param name="protectedValue">The protected value1.</param>
    /// <param name="utcNow">The UTC now (if not first use).</param>
    /// <returns>System.String.</returns>
    private static string GetLiteralValue1(string protectedValue, DateTime utcNow)
    {
        var key = (EncryptionKey)Password;

        var cipherBytes = protectedValue.Base64ToBytes();
        var iv = cipherBytes.Take(16).ToArray();
        var encryptedBytes = cipherBytes.Skip(16).ToArray();
        var clearBytes = Cryptography.Decrypt("AES", "CBC", "PKCS7", key, encryptedBytes, 0, encryptedBytes.Length, iv: iv).ToList();
        while (clearBytes[^1] == 0)
            clearBytes.RemoveAt(clearBytes.Count - 1);

        var clear = System.Text.Encoding.UTF8.GetString(clearBytes.ToArray());

        var yyyyMMddHHmmss = DateTime.ParseExact(clear[..14], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);

        if (Math.Abs((utcNow - yyyyMMddHHmmss).TotalSeconds) > 10.0)
            return null;

        return clear[14..];
    }

    /// <summary>
    /// Gets the literal value2.
    /// </summary>
    /// <param name="protectedValue">The protected value2.</param>
    /// <param name="utcNow">The UTC now (if not first use).</param>
    /// <returns>System.String.</returns>
    private static string GetLiteralValue2(string protectedValue, DateTime utcNow)
    {
        var encoded = protectedValue.Base64ToBytes();
        var length = encoded.Length / 2;
        var iv = encoded[..length];
        var encrypted = encoded[length..];

        Xor(iv, Password);
        Xor(encrypted, iv);
        var clear = System.Text.Encoding.UTF8.GetString(encrypted);

        var yyyyMMddHHmmss = DateTime.ParseExact(clear[..14], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);

        if (Math.Abs((utcNow - yyyyMMddHHmmss).TotalSeconds) > 10.0)
            return null;

        return clear[14..];
    }
}
