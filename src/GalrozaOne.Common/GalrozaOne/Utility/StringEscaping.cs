using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using GalrozaOne.Exceptions;
using GalrozaOne.Threading;

namespace GalrozaOne.Utility;

/// <summary>
/// Parametrized escaping class, based on various references.
/// Applies to strings only, nor identifier, not paths.
/// For path, see <see cref="FilePath" />
/// </summary>
public class StringEscaping
{
    /// <summary>
    /// The escape character
    /// </summary>
    private readonly char _escapeChar;

    /// <summary>
    /// The escaped values
    /// </summary>
    private readonly bool[][] _escaped = new bool[256][];

    /// <summary>
    /// The known escapes
    /// </summary>
    private readonly IDictionary<char, string>? _knownEscapes;

    /// <summary>
    /// The escape Unicode prefix
    /// </summary>
    private readonly string? _escapeUnicodePrefix;

    /// <summary>
    /// The escape hexadecimal prefix
    /// </summary>
    private readonly string? _escapeHexPrefix;

    /// <summary>
    /// The escape hexadecimal suffix
    /// </summary>
    private readonly string? _escapeHexSuffix;

    /// <summary>
    /// C# escaping
    /// </summary>
    public static readonly StringEscaping C;

    /// <summary>
    /// XML escaping
    /// </summary>
    public static readonly StringEscaping Xml;

    /// <summary>
    /// URL path escaping
    /// </summary>
    public static readonly StringEscaping Url;

    /// <summary>
    /// URL query branch escaping
    /// </summary>
    public static readonly StringEscaping UrlQuery;

    /// <summary>
    /// The characters that URLs must escape
    /// </summary>
    private static string? s_urlMustEscapeChars;

    /// <summary>
    /// The characters that URL queries must escape
    /// </summary>
    private static string? s_urlQueryMustEscapeChars;

    /// <summary>
    /// Initializes the <see cref="StringEscaping"/> class.
    /// </summary>
    static StringEscaping()
    {
        C = new StringEscaping(
            '\\',
            escapeControls: true,
            mustEscape: "\"",
            knownEscapes: new Dictionary<char, string>
            {
                {'\\', "\\"},
                {'\b', "b"},
                {'\f', "f"},
                {'\n', "n"},
                {'\r', "r"},
                {'\t', "t"},
            },
            escapeUnicodePrefix: "u");
        // XML escaping writes named entities where one exists and uses &#xHH; for other chars. It
        // has no Unicode prefix, so chars above 0x7F are written as UTF-8 bytes.
        Xml = new StringEscaping(
            '&',
            escapeControls: true,
            mustEscape: "\"'<>=",
            knownEscapes: new Dictionary<char, string>
            {
                {'&', "amp;"},
                {'"', "quot;"},
                {'\'', "apos;"},
                {'<', "lt;"},
                {'>', "gt;"},
                {'=', "#x3D;"},
            },
            escapeHexPrefix: "#x", escapeHexSuffix: ";");
        // The empty hex prefix produces %HH. Since there is no Unicode prefix, each escaped char
        // is written byte by byte as UTF-8.
        Url = new StringEscaping('%', escapeControls: true, mustEscape: MakeUrlMustEscapeChars(), escapeHexPrefix: "");
        UrlQuery = new StringEscaping('%', escapeControls: true, mustEscape: MakeUrlQueryMustEscapeChars(), escapeHexPrefix: "");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringEscaping"/> class.
    /// </summary>
    /// <param name="escapeChar">The escape character.</param>
    /// <param name="escapeControls">if set to <c>true</c>, controls are escaped (<c>ESC</c> is escaped as <c>\0x1b</c>).</param>
    /// <param name="mustEscape">The other escape characters.</param>
    /// <param name="knownEscapes">The known escapes (such as "\b" for the <c>BS</c>. Keys must be included in <see cref="mustEscape"/>.</param>
    /// <param name="escapeUnicodePrefix">The escape Unicode prefix.</param>
    /// <param name="escapeHexPrefix">The escape hexadecimal prefix.</param>
    /// <param name="escapeHexSuffix">The escape hexadecimal suffix.</param>
    public StringEscaping(char escapeChar, bool escapeControls = false, string? mustEscape = null,
        IDictionary<char, string>? knownEscapes = null,
        string? escapeUnicodePrefix = null,
        string? escapeHexPrefix = null, string? escapeHexSuffix = null)
    {
        _escapeChar = escapeChar;
        // escape control characters (ASCII-7-bit min / max)
        if (escapeControls)
            for (var c = (char)0x00; c < (char)0x20; c++)
                SetEscaped(c);
        if (mustEscape != null)
            foreach (var c in mustEscape)
                SetEscaped(c);
        // always escape the escape character itself
        SetEscaped(EscapeChar);
        if (knownEscapes != null)
            foreach (var c in knownEscapes.Keys)
                SetEscaped(c);
        _knownEscapes = knownEscapes;
        _escapeUnicodePrefix = escapeUnicodePrefix;
        _escapeHexPrefix = escapeHexPrefix;
        _escapeHexSuffix = escapeHexSuffix;
    }

    /// <summary>
    /// Gets the escape character.
    /// </summary>
    /// <summary>
    /// C-like escaping (control characters as \b \f \n \r \t or \uXXXX), where each given sequence is the escape
    /// character followed by a character that must be escaped, such as <c>\"</c>.
    /// </summary>
    public StringEscaping(params string[] escapeSequences)
        : this(escapeSequences[0][0], escapeControls: true, mustEscape: string.Concat(escapeSequences.Select(s => s.Substring(1))),
            knownEscapes: CreateKnownEscapes(escapeSequences),
            escapeUnicodePrefix: "u")
    {
    }

    private static Dictionary<char, string> CreateKnownEscapes(string[] escapeSequences)
    {
        var knownEscapes = new Dictionary<char, string>
        {
            {'\b', "b"},
            {'\f', "f"},
            {'\n', "n"},
            {'\r', "r"},
            {'\t', "t"},
        };
        foreach (var escapeSequence in escapeSequences)
            knownEscapes[escapeSequence[1]] = escapeSequence.Substring(1);
        return knownEscapes;
    }

    public char EscapeChar => _escapeChar;

    /// <summary>
    /// Gets the known escapes.
    /// </summary>
    public IDictionary<char, string>? KnownEscapes => _knownEscapes;

    /// <summary>
    /// Gets the escape Unicode prefix.
    /// </summary>
    public string? EscapeUnicodePrefix => _escapeUnicodePrefix;

    /// <summary>
    /// Gets a value indicating whether this instance handles Unicode escape.
    /// </summary>
    public bool HandlesUnicode => EscapeUnicodePrefix != null;

    /// <summary>
    /// Gets the escape hexadecimal prefix.
    /// </summary>
    public string? EscapeHexPrefix => _escapeHexPrefix;

    /// <summary>
    /// Gets the escape hexadecimal suffix.
    /// </summary>
    public string? EscapeHexSuffix => _escapeHexSuffix;

    /// <summary>
    /// Makes the chars that URLs must escape.
    /// </summary>
    /// <returns></returns>
    private static string MakeUrlMustEscapeChars()
    {
        // The string is built once and cached for later calls.
        return s_urlMustEscapeChars ?? (s_urlMustEscapeChars = BuildUrlMustEscapeChars(false));
    }

    /// <summary>
    /// Builds the chars that URLs, or with queryUnreserved URL queries, must escape.
    /// </summary>
    /// <param name="queryUnreserved">if set to <c>true</c> [query].</param>
    /// <returns></returns>
    private static string BuildUrlMustEscapeChars(bool queryUnreserved)
    {
        // RFC 2396 / 3986
        var chars = new StringBuilder();
        for (var c = (char)0; c < 127; c++)
            switch (char.GetUnicodeCategory(c))
            {
                case UnicodeCategory.UppercaseLetter:
                case UnicodeCategory.LowercaseLetter:
                case UnicodeCategory.DecimalDigitNumber:
                    break;
                default:
                    // These punctuation characters are unreserved and stay literal. All other
                    // ASCII characters that are not letters or digits go into the must-escape
                    // list.
                    if ("$!()*-._'".Contains(c))
                        break;
                    // In query mode, these delimiters are also left literal.
                    if (queryUnreserved && ":/?@&=".Contains(c))
                        break;

                    chars.Append(c);
                    break;
            }

        // There are 65408 slots, which is exactly 0x7F up to 0xFFFE inclusive. This marks DEL and
        // every non-ASCII char so that they get escaped as UTF-8 bytes.
        var utf8ToEscape = new char[65408];
        var index = 0;
        for (var c = (char)0x07F; c < char.MaxValue; c++)
            utf8ToEscape[index++] = c;
        chars.Append(utf8ToEscape);
        return chars.ToString();
    }

    /// <summary>
    /// Makes the chars that URL queries must escape.
    /// </summary>
    /// <returns></returns>
    private static string MakeUrlQueryMustEscapeChars()
    {
        return s_urlQueryMustEscapeChars ?? (s_urlQueryMustEscapeChars = BuildUrlMustEscapeChars(true));
    }

    /// <summary>
    /// Sets the c to be escaped.
    /// </summary>
    /// <param name="c">The escaped value.</param>
    private void SetEscaped(char c)
    {
        // first one is enough to find the right page
        var secondChar = (byte)(c >> 8);
        // Pages are created only when a character in that range is marked, so sets that are mostly
        // ASCII use little memory.
        var page = _escaped[secondChar];
        if (page == null)
            // and there's nothing, make it
            _escaped[secondChar] = page = new bool[256];
        // A character is stored in a two-level table: the high byte picks a page of 256 flags and
        // the low byte picks the flag. For example, 'é' (0x00E9) lands in page 0, slot 0xE9.
        page[c % 256] = true;
    }

    /// <summary>
    /// Determines whether the specified character is escaped.
    /// </summary>
    /// <param name="c">The c.</param>
    /// <returns>
    ///   <c>true</c> if the specified c is escaped; otherwise, <c>false</c>.
    /// </returns>
    private bool IsEscaped(char c)
    {
        var secondChar = (byte)(c >> 8);
        var page = _escaped[secondChar];
        // A page that was never created means no character in that 256-character range is escaped.
        if (page == null)
            return false;
        return page[c % 256];
    }

    /// <summary>
    /// Escapes the specified raw.
    /// </summary>
    /// <param name="raw">The raw.</param>
    /// <returns></returns>
    public string? Escape(string? raw)
    {
        if (raw == null) return null;
        StringBuilder? escaped = null;
        var pos = 0;
        foreach (var c in raw)
        {
            if (IsEscaped(c))
            {
                if (escaped == null)
                    escaped = new StringBuilder(raw[..pos]);
                // a surrogate pair is written as the UTF-8 bytes of the whole character
                if (!HandlesUnicode && char.IsSurrogatePair(raw, pos) && IsEscaped(raw[pos + 1]))
                    escaped.Append(EscapeUtf8(raw.Substring(pos, 2)));
                else if (!(!HandlesUnicode && pos > 0 && char.IsSurrogatePair(raw, pos - 1) && IsEscaped(raw[pos - 1])))
                    escaped.Append(EscapeCharacter(c));
            }
            else escaped?.Append(c);

            pos++;
        }

        if (escaped == null)
            return raw;

        return escaped.ToString();
    }

    /// <summary>
    /// Escapes the char.
    /// If <see cref="HandlesUnicode"/> is <c>false</c>, the UTF8 bytes of the char are escaped.
    /// </summary>
    /// <param name="c">The char.</param>
    /// <returns>Escaped char</returns>
    private string EscapeCharacter(char c)
    {
        // not all escapes support unicode
        // in this case escape each UTF8 byte separately 
        if (!HandlesUnicode)
        {
            // Each UTF-8 byte is turned into a char at or below 0xFF and escaped on its own. For
            // example, 'é' becomes %C3%A9.
            var utf8bytes = Encoding.UTF8.GetBytes([c]);
            return string.Concat(utf8bytes.Select(b => (char)b).Select(Escape));
        }

        return Escape(c);
    }

    /// <summary>
    /// Escapes each UTF8 byte of the given text separately.
    /// </summary>
    /// <param name="s">The text.</param>
    /// <returns>Escaped bytes</returns>
    private string EscapeUtf8(string s)
    {
        var utf8bytes = Encoding.UTF8.GetBytes(s);
        return string.Concat(utf8bytes.Select(b => (char)b).Select(Escape));
    }

    /// <summary>
    /// Escapes the specified <see cref="char" />.
    /// </summary>
    /// <param name="c">The character.</param>
    /// <returns></returns>
    /// <exception cref="MisconceptionException">Unknown character escaping</exception>
    private string Escape(char c)
    {
        string? knownEscape;
        // Known short forms take priority over numeric forms.
        if (KnownEscapes != null && KnownEscapes.TryGetValue(c, out knownEscape))
        {
            return $"{EscapeChar}{knownEscape}";
        }

        if (EscapeUnicodePrefix != null)
        {
            return $"{EscapeChar}{EscapeUnicodePrefix}{(int)c:X04}";
        }

        if (EscapeHexPrefix != null)
        {
            // X02 gives at least two digits. Because of byte splitting, values reaching here are
            // at most 0xFF when there is no Unicode prefix.
            return $"{EscapeChar}{EscapeHexPrefix}{(int)c:X02}{EscapeHexSuffix ?? ""}";
        }

        // This is reached only when the instance has neither a Unicode nor a hex prefix and the
        // char has no known short form.
        throw new MisconceptionException("E0061");
    }

    /// <summary>
    /// Unescapes the specified escaped.
    /// </summary>
    /// <param name="escaped">The escaped.</param>
    /// <returns></returns>
    [return: NotNullIfNotNull(nameof(escaped))]
    public string? Unescape(string? escaped)
    {
        // Without a Unicode form, escapes stand for UTF-8 bytes. These are collected and decoded
        // together so that multi-byte sequences come back whole.
        if (!HandlesUnicode)
            return UnescapeBytes(escaped);

        if (escaped == null) return null;
        var unescaped = new StringBuilder(escaped.Length * 2);
        for (var pos = 0; pos < escaped.Length;)
        {
            var c = escaped[pos++];
            if (c == EscapeChar)
            {
                unescaped.Append(Unescape(escaped, ref pos));
                continue;
            }

            unescaped.Append(c);
        }

        return unescaped.ToString();
    }

    /// <summary>
    /// Unescapes the bytes.
    /// </summary>
    /// <param name="escaped">The escaped.</param>
    /// <returns></returns>
    [return: NotNullIfNotNull(nameof(escaped))]
    private string? UnescapeBytes(string? escaped)
    {
        if (escaped == null) return null;
        using var unescaped = new MemoryStream(escaped.Length * 2);
        // ReSharper disable once TooWideLocalVariableScope
        char c;
        for (var pos = 0; pos < escaped.Length;)
        {
            c = escaped[pos++];
            if (c == EscapeChar)
                unescaped.WriteByte((byte)Unescape(escaped, ref pos));
            else if (c < 0x80)
                unescaped.WriteByte((byte)c);
            else
            {
                // non-ASCII chars left raw are written as their UTF-8 bytes
                var count = char.IsSurrogatePair(escaped, pos - 1) ? 2 : 1;
                unescaped.Write(Encoding.UTF8.GetBytes(escaped.Substring(pos - 1, count)));
                pos += count - 1;
            }
        }

        // GetBuffer can be longer than the data written, so only Length bytes are decoded.
        return Encoding.UTF8.GetString(unescaped.GetBuffer(), 0, (int)unescaped.Length);
    }

    /// <summary>
    /// Unescapes the specified escaped.
    /// </summary>
    /// <param name="escaped">The escaped.</param>
    /// <param name="pos">The pos.</param>
    /// <returns>Unescaped char</returns>
    private char Unescape(string escaped, ref int pos)
    {
        if (KnownEscapes != null)
        {
            // dead simple
            foreach (var knownEscape in KnownEscapes)
                if (escaped.IndexOf(knownEscape.Value, pos, StringComparison.Ordinal) == pos)
                {
                    pos += knownEscape.Value.Length;
                    return knownEscape.Key;
                }
        }

        if (EscapeUnicodePrefix != null && escaped.IndexOf(EscapeUnicodePrefix, pos, StringComparison.Ordinal) == pos)
        {
            pos += EscapeUnicodePrefix.Length;
            var hex = escaped.Substring(pos, 4);
            pos += 4;
            // Exactly four hex digits are read after the prefix. If the input is too short,
            // Substring throws.
            return (char)System.Convert.ToInt16(hex, 16);
        }

        if (EscapeHexPrefix != null && escaped.IndexOf(EscapeHexPrefix, pos, StringComparison.Ordinal) == pos)
        {
            pos += EscapeHexPrefix.Length;
            string hex;
            if (EscapeHexSuffix != null)
            {
                // with suffix
                var posSep = escaped.IndexOf(EscapeHexSuffix, pos, StringComparison.Ordinal);
                // With a suffix, the digits run up to the next suffix. If no suffix is found,
                // IndexOf returns -1 and Substring throws.
                hex = escaped.Substring(pos, posSep - pos);
                pos = posSep + EscapeHexSuffix.Length;
            }
            else
            {
                // without
                hex = escaped.Substring(pos, 2);
                pos += 2;
            }

            return (char)System.Convert.ToInt16(hex, 16);
        }

        // basic escape, the escaped character becomes itself
        return escaped[pos++];
    }

    /// <summary>
    /// Joins collection of string, escaping each and the separator.
    /// </summary>
    /// <param name="separator">The separator.</param>
    /// <param name="raws">The raws.</param>
    /// <returns></returns>
    /// <exception cref="System.InvalidOperationException">Given separator must be escaped in parts</exception>
    public string EscapeJoin(char separator, IEnumerable<string> raws)
    {
        // The separator has to be in the escaped set, so it can never appear raw inside a part.
        // Otherwise SplitUnescape could not split the parts apart again.
        if (!IsEscaped(separator)) throw new InvalidOperationException("Given separator must be escaped in parts");
        return string.Join(separator.ToString(), raws.Select(Escape));
    }

    /// <summary>
    /// Splits and unescapes.
    /// </summary>
    /// <param name="separator">The separator.</param>
    /// <param name="escaped">The escaped.</param>
    /// <returns></returns>
    public IEnumerable<string?> SplitUnescape(char separator, string escaped)
    {
        // Splitting on the raw separator is valid only because EscapeJoin always escapes that
        // separator inside parts.
        var unescaped = escaped.Split(separator);
        return unescaped.Select(this.Unescape);
    }
}
