using System;
using System.Globalization;

namespace GalrozaOne.Utility;

/// <summary>
/// Culture-neutral number formatting and parsing.
/// </summary>
public static class NeutralStringExtensions
{
    private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

    /// <summary>
    /// Formats the value with the invariant culture.
    /// </summary>
    public static string ToNeutralString<TValue>(this TValue value)
        where TValue : struct, IFormattable
        => value.ToString(null, CultureInfo.InvariantCulture);

    /// <summary>
    /// Formats the value in the given base (2 to 36), padded with zeros to <paramref name="length"/> digits when given.
    /// </summary>
    public static string ToNeutralString(this uint value, int @base, bool upperCase = false, int? length = null)
        => ToNeutralString((ulong)value, @base, upperCase, length);

    /// <summary>
    /// Formats the value in the given base (2 to 36), padded with zeros to <paramref name="length"/> digits when given.
    /// </summary>
    public static string ToNeutralString(this ulong value, int @base, bool upperCase = false, int? length = null)
    {
        if (@base < 2 || @base > Digits.Length)
            throw new ArgumentOutOfRangeException(nameof(@base));
        var digits = new char[64];
        var index = digits.Length;
        do
        {
            digits[--index] = Digits[(int)(value % (ulong)@base)];
            value /= (ulong)@base;
        } while (value != 0);
        var result = new string(digits, index, digits.Length - index);
        if (length.HasValue && result.Length < length.Value)
            result = result.PadLeft(length.Value, '0');
        return upperCase ? result.ToUpperInvariant() : result;
    }

    /// <summary>
    /// Reads a number in the given base at the start of the string, taking at most <paramref name="maxLength"/> digits
    /// when given.
    /// </summary>
    /// <returns>The value (null when there is no digit) and the number of characters read.</returns>
    public static (long? Value, int Count) TryParseNeutralInt(this string s, int @base, int? maxLength = null)
    {
        long value = 0;
        var count = 0;
        while (count < s.Length && (!maxLength.HasValue || count < maxLength.Value))
        {
            var digit = Digits.IndexOf(char.ToLowerInvariant(s[count]));
            if (digit < 0 || digit >= @base)
                break;
            value = value * @base + digit;
            count++;
        }
        return count == 0 ? (null, 0) : (value, count);
    }
}
