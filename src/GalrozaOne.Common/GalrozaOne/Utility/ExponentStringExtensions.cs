using System;
using System.Globalization;
using System.Text;

namespace GalrozaOne.Utility;

/// <summary>
/// Writes and reads exponents as superscript digits (such as ² or ⁻¹).
/// </summary>
public static class ExponentStringExtensions
{
    private const string SuperscriptDigits = "⁰¹²³⁴⁵⁶⁷⁸⁹";
    private const char SuperscriptMinus = '⁻';

    /// <summary>
    /// Writes the exponent in superscript digits, for example -2 as ⁻².
    /// </summary>
    public static string ToExponentString(this int exponent)
    {
        var sb = new StringBuilder();
        if (exponent < 0)
            sb.Append(SuperscriptMinus);
        foreach (var digit in Math.Abs((long)exponent).ToString(CultureInfo.InvariantCulture))
            sb.Append(SuperscriptDigits[digit - '0']);
        return sb.ToString();
    }

    /// <summary>
    /// Reads an exponent written in superscript digits (plain digits and minus are accepted too).
    /// </summary>
    /// <exception cref="FormatException">The text is not an exponent</exception>
    public static int FromExponentString(this string literalExponent)
    {
        var sb = new StringBuilder();
        foreach (var c in literalExponent)
        {
            var superscriptDigit = SuperscriptDigits.IndexOf(c);
            if (superscriptDigit >= 0)
                sb.Append((char)('0' + superscriptDigit));
            else if (c == SuperscriptMinus)
                sb.Append('-');
            else
                sb.Append(c);
        }
        return int.Parse(sb.ToString(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
    }
}
