using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Text
{
    /// <summary>
    /// Escapes characters in a string
    /// </summary>
    public partial class StringEscaper
    {
        /// <summary>
        /// The escaped string prefix
        /// </summary>
        private readonly string _escapedStringPrefix;

        /// <summary>
        /// Gets the escaped string prefix.
        /// </summary>
        /// <value>The escaped string prefix.</value>
        public string EscapedStringPrefix => _escapedStringPrefix;

        /// <summary>
        /// The encoding (e.g. when some bytes represent one char)
        /// </summary>
        private readonly Encoding _encoding;

        /// <summary>
        /// Gets the encoding.
        /// </summary>
        /// <value>The encoding.</value>
        public Encoding Encoding => _encoding;

        /// <summary>
        /// The char escaper
        /// </summary>
        private readonly CharEscaper _charEscaper;

        /// <summary>
        /// Gets the char escaper.
        /// </summary>
        /// <value>The char escaper.</value>
        public CharEscaper CharEscaper => _charEscaper;

        /// <summary>
        /// The char selector : tells which char needs escaping
        /// </summary>
        private readonly CharSelector _charSelector;

        /// <summary>
        /// Gets the char selector.
        /// </summary>
        /// <value>The char selector.</value>
        public CharSelector CharSelector => _charSelector;

        /// <summary>
        /// Return the generic URI escaper
        /// </summary>
        static public readonly StringEscaper Uri = new StringEscaper(Text.CharSelector.Uri, CharEscaper.Uri, Encoding.UTF8, "");
        /// <summary>
        /// Return a query part (between ? and =) escaper
        /// </summary>
        static public readonly StringEscaper UriQueryPart = new StringEscaper(CharSelector.UriQueryPart, CharEscaper.Uri, Encoding.UTF8, "");

        /// <summary>
        /// Escapes the specified raw string.
        /// </summary>
        /// <param name="rawString">The raw string.</param>
        /// <returns>Escaped string</returns>
        public string Escape(string rawString)
        {
            // Null input is passed through as null instead of raising.
            if (rawString == null)
                return null;
            var sb = new StringBuilder();
            // Iterating Unicode chars rather than UTF-16 units keeps surrogate pairs together, so
            // a character outside the BMP is selected and escaped as one unit.
            foreach (var c in rawString.GetUnicodeChars())
                if (MustEscape(c))
                    sb.Append(EscapeChar(c));
                else
                    sb.Append(c.GetUcs2Chars());
            // The prefix is added only when escaping changed something, so text that needed no
            // escaping comes back as is and TryUnescape later treats it as not escaped (returns
            // null for it).
            if (sb.ToString() != rawString)
                sb.Insert(0, EscapedStringPrefix);
            return sb.ToString();
        }

        /// <summary>
        /// Unescapes the specified escaped string.
        /// </summary>
        /// <param name="escapedString">The escaped string.</param>
        /// <returns>Unescaped string</returns>
        public string Unescape(string escapedString)
        {
            // Strings that are not escaped, including null, are returned unchanged.
            return TryUnescape(escapedString) ?? escapedString;
        }

        /// <summary>
        /// Unescapes the specified string, if it is escaped
        /// </summary>
        /// <param name="escapedString">The escaped string.</param>
        /// <returns>
        /// null is not escaped
        /// </returns>
        public string TryUnescape(string escapedString)
        {
            // Without the prefix the string is considered not escaped and null is returned, which
            // Unescape turns back into the input unchanged.
            if (escapedString == null || !escapedString.StartsWith(EscapedStringPrefix))
                return null;
            var unicodeChars = new List<UnicodeChar>();
            // read data in buffer
            foreach (var decodeResult in GetUnicodeChars(escapedString, EscapedStringPrefix.Length))
            {
                var unicodeChar = decodeResult.Item1;
                if (unicodeChar != null)
                    unicodeChars.AddRange(unicodeChar);
                var multiCharByte = decodeResult.Item2;
                if (multiCharByte != null)
                    if (Encoding == null)
                        // 1-to-1, good enough
                        unicodeChars.AddRange(multiCharByte);
                    else
                    {
                        // Each unescaped value is taken as one byte of the encoded form, since
                        // EscapeChar wrote one escape per byte from Encoding.GetBytes; the cast
                        // keeps only the low 8 bits of the code.
                        var bytes = multiCharByte.Select(c => (byte)c.Code).ToArray();
                        var decodedString = Encoding.GetString(bytes);
                        unicodeChars.AddRange(decodedString.GetUnicodeChars());
                    }
            }
            // unescaped string should be returned
            return unicodeChars.GetUcs2String();
        }

        /// <summary>
        /// Gets the strings in an escaped string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="startIndex">Start index.</param>
        /// <returns>Enumeration of tuple of
        /// - chars that were not escaped
        /// or 
        /// - list of chars that makes a multi-char
        /// </returns>
        private IEnumerable<(IEnumerable<UnicodeChar>, IEnumerable<UnicodeChar>)> GetUnicodeChars(string s, int startIndex)
        {
            // Consecutive chars are grouped by their escaped flag, so a run of escaped bytes is
            // decoded together; a multi-byte character split across several escapes only decodes
            // correctly as one run.
            foreach (var streak in GetEncodedChars(s, startIndex).GetImmutableArrayStreaks((c1, c2) => c1.Item2 == c2.Item2))
                if (streak[0].Item2)
                    yield return (null, streak.Select(c => c.Item1));
                else
                    yield return (streak.Select(c => c.Item1), null);
        }

        /// <summary>
        /// Gets the encoded chars, i.e. the raw chars and bool indicating that it is escaped (in this case, even 1-char is returned)
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="index">The index.</param>
        /// <returns>Enumeration of tuple of raw char and bool if it is escaped</returns>
        private IEnumerable<(UnicodeChar, bool)> GetEncodedChars(string s, int index)
        {
            while (index < s.Length)
            {
                // An escape is tried at every position; when it fails the single UTF-16 char there
                // is passed through unescaped and the index moves by one.
                var (unicodeChar, escapedLength) = TryUnescape(s, index);
                if (unicodeChar != null)
                {
                    yield return (unicodeChar.Value, true);
                    // The index moves past the whole escape sequence, whose length is reported by
                    // the char escaper, so the next read starts after it.
                    index += escapedLength;
                }
                else
                    yield return (new UnicodeChar(s[index++]), false);
            }
        }

        /// <summary>
        /// Determines whether the specified character must be escaped.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns><c>true</c> if the specified character must be escaped; otherwise, <c>false</c>.</returns>
        protected virtual bool MustEscape(UnicodeChar c)
        {
            // The selector lists the chars allowed as is; anything it does not select is escaped.
            return !CharSelector.Select(c);
        }

        /// <summary>
        /// Escapes the specified character.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>Escaped character</returns>
        protected virtual string EscapeChar(UnicodeChar c)
        {
            if (Encoding == null)
                return TryEscape(c);
            var sb = new StringBuilder();
            // Each byte of the encoded character is escaped on its own; for UTF-8 a two-byte
            // character yields two escape sequences in a row.
            foreach (var b in Encoding.GetBytes(c.GetUcs2Chars()))
            {
                var escapedChar = TryEscape(new UnicodeChar(b));
                // If any byte cannot be escaped the whole character gives null, which
                // StringBuilder.Append in Escape adds as nothing.
                if (escapedChar == null)
                    return null;
                sb.Append(escapedChar);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tries to escape.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>Escaped character if escape is possible</returns>
        protected virtual string TryEscape(UnicodeChar c)
        {
            return CharEscaper.TryEscape(c);
        }

        /// <summary>
        /// Tries to unescape, i.e. returns the char if ok and escaped length
        /// </summary>
        /// <param name="s">The escaped string.</param>
        /// <param name="index">The index, i.e. escape begins there.</param>
        /// <returns>
        /// char value, which might be null
        /// escaped length : number of chars that is taken to escape
        /// </returns>
        protected virtual (UnicodeChar?, int) TryUnescape(string s, int index)
        {
            return CharEscaper.TryUnescape(s, index);
        }
    }
}
