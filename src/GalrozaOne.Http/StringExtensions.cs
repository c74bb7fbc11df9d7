/*
 * String helpers for HTTP code: prefix stripping, quote-aware splitting, query-parameter lookup,
 * Base64 decoding and percent-encoding. Query strings are split on '&' into QueryParameter values,
 * and lookups use each parameter's Matches. Encoding walks the string by code point. It keeps
 * unreserved ASCII and any caller-given reserved characters literal, and writes every other byte
 * as %XX, using UTF-8 when no encoding is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GalrozaOne.Http.Utility;

static class StringExtensions
{
    /// <summary>
    /// Empty set, so UrlEncode(str, encoding) leaves only the fixed unreserved characters
    /// unescaped.
    /// </summary>
    static readonly char[] NoReservedChars = Array.Empty<char>();

    public static string RemovePrefix(this string text, string remove)
    {
        return text.RemovePrefix(remove, StringComparison.CurrentCulture);
    }

    /// <summary>
    /// Only one leading occurrence is removed: RemovePrefix("//a", "/") gives "/a".
    /// </summary>
    public static string RemovePrefix(this string text, string remove, StringComparison comparison)
    {
        if (text.StartsWith(remove, comparison))
            return text.Substring(remove.Length);
        return text;
    }

    public static bool EqualsIgnoreCase(this string one, string another)
    {
        return string.Compare(one, another, StringComparison.OrdinalIgnoreCase) == 0;
    }

    public static bool IsEmpty(this string text)
    {
        return string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// With unquote set and at least two characters, the first character, whatever it is, counts as
    /// the quote, and both ends are dropped when the last one matches it: "'x'" becomes "x".
    /// </summary>
    static string GetBuilderString(StringBuilder sb, bool unquote)
    {
        if (!unquote || sb.Length < 2)
            return sb.ToString();

        var quote = sb[0];
        if (sb[sb.Length - 1] == quote)
        {
            sb.Remove(sb.Length - 1, 1);
            sb.Remove(0, 1);
        }

        return sb.ToString();
    }

    public static string[] SplitQuoted(this string str, char[] separators)
    {
        const char quoteChar = '"';
        var list = new List<string>();
        // True inside a double-quoted run, where separators do not split; the quote characters
        // stay in the output.
        var quote = false;
        var lastSeparator = 0;
        // Running one past the end flushes the last segment, so "a,\"b,c\",d" split on ',' gives
        // a, "b,c" and d; an empty string gives one empty element.
        for (var i = 0; i <= str.Length; i++)
        {
            if (i >= str.Length || separators.Contains(str[i]) && !quote)
            {
                list.Add(str.Substring(lastSeparator, i - lastSeparator));
                lastSeparator = i + 1;
            }
            else if (str[i] == quoteChar)
            {
                quote = !quote;
            }
        }

        return list.ToArray();
    }

    public static IEnumerable<QueryParameter> ParseQueryParameters(this string query)
    {
        // Null stays null, and an empty query gives no parameters rather than one empty parameter.
        return query == null ? null : query == "" ? Array.Empty<QueryParameter>() : query.Split('&').Select(QueryParameter.FromString).ToArray();
    }

    static string ToQueryString(IEnumerable<QueryParameter> queryParameters)
    {
        return string.Join("&", queryParameters.Select(kv => kv.ToString()));
    }


    static QueryParameter ByName(IEnumerable<QueryParameter> queryParameters, string key, bool caseSensitive)
    {
        return queryParameters.FirstOrDefault(arg => arg.Matches(key, caseSensitive));
    }

    public static bool HasQueryParameter(this string url, string key, bool caseSensitive)
    {
        if (url == null)
            return false;
        // Without a '?', IndexOf gives -1 and the whole URL is parsed as the query; a URL ending
        // in '?' yields no parameters.
        var queryStart = url.IndexOf('?') + 1;
        return ByName(ParseQueryParameters(url.Substring(queryStart)), key, caseSensitive) != null;
    }

    public static byte[] DecodeBase64(this string str)
    {
        return Convert.FromBase64String(str);
    }

    public static string EscapeUrlReserved(this string str, Encoding encoding)
    {
        return str.UrlEncode(";/?:@&=+$,", encoding);
    }

    public static string UrlEncode(this string str, Encoding encoding)
    {
        return str.UrlEncode(NoReservedChars, encoding);
    }

    public static string UrlEncode(this string str, Encoding encoding, char[] reservedChars)
    {
        return str.UrlEncode(reservedChars, encoding);
    }

    public static string UrlEncode(this string str, IEnumerable<char> reservedChars, Encoding encoding)
    {
        // Surrogate pairs are encoded as a unit; with UTF-8, "é" becomes %C3%A9 and a space
        // becomes %20.
        return string.Join("", SplitCodePoints(str).Select(s => s.Length == 1
            ? EscapeChar(s[0], reservedChars, encoding)
            : string.Join("", (encoding ?? Encoding.UTF8).GetBytes(s).Select(b => EscapeByte(b, reservedChars)))));
    }

    static IEnumerable<string> SplitCodePoints(string str)
    {
        for (var i = 0; i < str.Length; i++)
        {
            if (char.IsHighSurrogate(str[i]) && i + 1 < str.Length && char.IsLowSurrogate(str[i + 1]))
            {
                yield return str.Substring(i, 2);
                i++;
            }
            else
            {
                yield return str[i].ToString();
            }
        }
    }

    static string EscapeChar(char ch, IEnumerable<char> reservedChars, Encoding encoding)
    {
        // ASCII is escaped directly as its own byte, so the encoding only matters above 0x7F.
        if (ch <= 0x7F)
            return EscapeByte((byte)ch, reservedChars);

        return string.Join("", (encoding ?? Encoding.UTF8).GetBytes(ch.ToString()).Select(b => EscapeByte(b, reservedChars)));
    }

    static string EscapeByte(byte b, IEnumerable<char> reservedChars)
    {
        char bch = (char)b;
        if ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~'".Contains(bch) || reservedChars.Contains(bch))
            return bch.ToString();

        return $"%{b:X2}";
    }

    public static string UrlDecode(this string str)
    {
        // Unlike form decoding, '+' is left as is, not turned into a space.
        return Uri.UnescapeDataString(str);
    }
}
