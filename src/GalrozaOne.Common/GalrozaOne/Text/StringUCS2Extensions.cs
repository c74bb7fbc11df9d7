namespace GalrozaOne.Text;

/// <summary>
/// UCS2 extensions
/// </summary>
public static class StringUCS2Extensions
{
    /// <summary>
    /// Determines whether this character is high surrogate.
    /// </summary>
    /// <param name="c">The c.</param>
    /// <returns></returns>
    public static bool IsHighSurrogate(this char c) => c >= '\xD800' && c <= '\xDBFF';

    /// <summary>
    /// Determines whether this instance is a low surrogate character.
    /// </summary>
    /// <param name="c">The c.</param>
    /// <returns></returns>
    public static bool IsLowSurrogate(this char c) => c >= '\xDC00' && c <= '\xDFFF';

    /// <summary>
    /// Gets the Unicode chars.
    /// </summary>
    /// <param name="chars">The chars.</param>
    /// <returns></returns>
    public static IEnumerable<UnicodeChar> GetUnicodeChars(this IEnumerable<char> chars)
    {
        // Holds one pending UTF-16 unit so a high surrogate can be paired with the low surrogate
        // that follows it.
        char? previousChar = null;
        foreach (var charItem in chars)
        {
            // Only a high surrogate directly followed by a low surrogate is merged; e.g. D83D then
            // DE00 yields code 0x1F600.
            if (previousChar != null && previousChar.Value.IsHighSurrogate() && charItem.IsLowSurrogate())
            {
                yield return new UnicodeChar((uint)char.ConvertToUtf32(previousChar.Value, charItem));
                // Clearing the pending unit keeps the low surrogate from being emitted a second
                // time on the next pass.
                previousChar = null;
                continue;
            }

            // An unpaired surrogate, or any ordinary char, is passed through as its own code
            // rather than rejected.
            if (previousChar != null)
                yield return new UnicodeChar(previousChar.Value);
            previousChar = charItem;
        }

        // Flushes the last unit, including a trailing lone high surrogate; an empty input yields
        // nothing.
        if (previousChar != null)
            yield return new UnicodeChar(previousChar.Value);
    }

    /// <summary>
    /// Gets the specified characters.
    /// </summary>
    /// <param name="chars">The chars.</param>
    /// <param name="index">The index.</param>
    /// <param name="count">The count.</param>
    /// <returns></returns>
    public static IEnumerable<UnicodeChar> GetUnicodeChars(this char[] chars, int index, int count) =>
        GetUnicodeChars(chars.Skip(index).Take(count));

    /// <summary>
    /// Converts to 1 or 2 chars.
    /// </summary>
    /// <param name="unicodeChar">The Unicode character.</param>
    /// <returns>UCS2 chars</returns>
    public static char[] GetUcs2Chars(this UnicodeChar unicodeChar)
    {
        // Codes at or below 0xFFFF, lone surrogates included, fit in a single char; other
        // codes go through ConvertFromUtf32.
        if (unicodeChar.Code <= 0xFFFF)
            return [(char)unicodeChar.Code];
        // ConvertFromUtf32 throws for codes above 0x10FFFF; lone surrogates produced by
        // GetUnicodeChars are returned as single chars above.
        return char.ConvertFromUtf32((int)unicodeChar.Code).ToCharArray();
    }

    /// <summary>
    /// Converts to 1 or 2 chars.
    /// </summary>
    /// <param name="unicodeChars">The Unicode chars.</param>
    /// <returns></returns>
    public static IEnumerable<char> GetUcs2Chars(this IEnumerable<UnicodeChar> unicodeChars) =>
        unicodeChars.SelectMany(unicodeChar => unicodeChar.GetUcs2Chars());

    /// <summary>
    /// Converts to string.
    /// </summary>
    /// <param name="unicodeChars">The Unicode chars.</param>
    /// <returns></returns>
    public static string GetUcs2String(this IEnumerable<UnicodeChar> unicodeChars) =>
        new(unicodeChars.GetUcs2Chars().ToArray());
}
