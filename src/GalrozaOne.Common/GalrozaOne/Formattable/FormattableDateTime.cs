/*
 * Wraps a DateTimeOffset and formats it with strings that mix plain .NET date patterns and extra
 * tokens written as a plus sign followed by letters. Format splits the string at each token. Plain
 * segments go to DateTimeOffset.ToString, and tokens go to FormatToken, which writes UTC markers,
 * Unix seconds and clock-aware hours. The short names "h" and "b" are first expanded into full
 * patterns. Instances compare by their instant.
 */
using GalrozaOne.Text;

using GalrozaOne.Threading;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GalrozaOne.Utility;

namespace GalrozaOne.Formattable
{
    public class FormattableDateTime : IFormattable, IComparable, IComparable<FormattableDateTime>
    {
        private readonly DateTimeOffset _dateTimeOffset;

        public FormattableDateTime(DateTimeOffset dateTimeOffset)
        {
            _dateTimeOffset = dateTimeOffset;
        }

        /// <summary>
        /// Matches a plus sign, an optional space and letters; in "g+ z" it finds "+ z" at index 1
        /// and captures " z".
        /// </summary>
        private static readonly Regex regex = RegexFactory.Create(@"\+(?<formatters>[ ]?[A-Za-z]+)");

        public DateTimeOffset DateTimeOffset => _dateTimeOffset;

        public static implicit operator FormattableDateTime(DateTimeOffset dateTimeOffset) => new FormattableDateTime(dateTimeOffset);

        private string Format(string? format, IFormatProvider? formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                return DateTimeOffset.ToString(format, formatProvider);

            format = AdjustFixedFormat(format);

            StringBuilder sc = new StringBuilder();
            var start = 0;

            var matches = regex.Matches(format);
            foreach (Match m in matches)
            {
                if (m.Index > start)
                {
                    var s = format.Substring(start, m.Index - start);
                    // Gaps that hold only whitespace are copied as they are instead of being read
                    // as a format string.
                    if (s.Count(c => char.IsWhiteSpace(c)) == s.Length)
                        sc.Append(s);
                    else
                        sc.Append(DateTimeOffset.ToString(s, formatProvider));
                }
                sc.Append(FormatToken(DateTimeOffset, m.Groups["formatters"].Value, formatProvider));
                start = m.Index + m.Length;
            }
            var lastpart = format.Substring(start, format.Length - start);
            if (lastpart.Length > 0)
                sc.Append(DateTimeOffset.ToString(lastpart, formatProvider));
            return sc.ToString();

        }

        private static string AdjustFixedFormat(string format)
        {
            // Example: "h" becomes "g+ z", which is the general pattern followed by " UTC" only
            // when the offset is zero.
            return format switch
            {
                "h" => "g+ z",
                "b" => "yyyy-MM-ddTHH:mm:ss+Z",
                _ => format,
            };
        }

        /// <summary>
        /// Reads the fiber's culture, not the formatProvider passed in for formatting.
        /// </summary>
        public static bool Is24H =>
            Threading.Fiber.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");

        public string ToString(string? format, IFormatProvider? formatProvider)
        {
            return Format(format, formatProvider);
        }

        public int CompareTo(FormattableDateTime? other)
        {
            // A null, and through CompareTo(object) any other type, sorts before this instance.
            if (other == null)
                return 1;
            return DateTimeOffset.CompareTo(other.DateTimeOffset);
        }

        public override string ToString() => ToString(null, null);

        public int CompareTo(object? obj) => CompareTo(obj as FormattableDateTime);

        private static string FormatToken(DateTimeOffset value, string t, IFormatProvider? formatProvider)
        {
            if (t.EndsWith("Z", StringComparison.OrdinalIgnoreCase))
            {
                var subt = t.Substring(0, t.Length - 1);
                var all = t[subt.Length..];
                // A bare Z token gives "Z" for an uppercase Z or "UTC" for a lowercase one at zero
                // offset, and nothing at any other offset.
                if (subt == "")
                {
                    // UTC, no format
                    if (value.Offset == TimeSpan.Zero)
                    {
                        // if marked as Z
                        if (all == "Z")
                            return "Z";
                        // if "as Z"
                        return "UTC";
                    }
                    return "";
                }
                // The space is added only when the zone text is not empty, so a nonzero offset
                // leaves no trailing space.
                if (subt == " ")
                {
                    var text = FormatToken(value, all, formatProvider);
                    if (text.Length > 0)
                        return " " + text;
                    return text;
                }
                // Letters before the Z form a date pattern, and the zone marker follows after a
                // space; for example "+dZ" gives the short date and then " UTC".
                return value.ToString(subt, formatProvider) + FormatToken(value, " " + all, formatProvider);
            }
            if (t == "s")
                return ((long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(formatProvider);
            if (t == "h" || t == "hh")
            {
                var hour = Is24H ? 'H' : 'h';
                t = t.Replace('h', hour);
                // The percent sign makes a one-letter pattern such as "H" act as a custom hour
                // specifier rather than a standard format.
                return value.ToString("%" + t, formatProvider);
            }
            return value.ToString(t, formatProvider);
        }
    }
}
