/*
 * Wraps a DateTimeOffset so it can be formatted with a syntax that mixes standard .NET date format
 * text with "+"-prefixed codes. Format first expands the shorthand formats, then splits the string
 * at each "+code" match. Text between codes goes through DateTimeOffset.ToString, and each code
 * goes through KeyFormat, which handles zone markers, Unix seconds and culture-aware hours.
 * Comparisons order instances by the wrapped DateTimeOffset.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Time.Formattable
{
    public class FormattableDateTime : IFormattable, IComparable, IComparable<FormattableDateTime>
    {
        private readonly DateTimeOffset _dateTimeOffset;

        public FormattableDateTime(DateTimeOffset dateTimeOffset)
        {
            _dateTimeOffset = dateTimeOffset;
        }

        /// <summary>
        /// Matches "+" followed by an optional single space and letters, and the capture keeps the
        /// space. For example, "g+ z" yields the match "+ z" with formatters " z".
        /// </summary>
        private static readonly Regex FormatCodeRegex = RegexFactory.Create("\\+(?<formatters>[ ]?[A-Za-z]+)", RegexOptions.None);

        /// <summary>
        /// Gets the date time offset.
        /// </summary>
        /// <value>
        /// The date time offset.
        /// </value>
        public DateTimeOffset DateTimeOffset => _dateTimeOffset;

        /// <summary>
        /// From anything returning a <see cref="DateTimeOffset"/>
        /// </summary>
        /// <param name="dateTimeOffset">The date time offset.</param>
        /// <returns></returns>
        public static implicit operator FormattableDateTime(DateTimeOffset dateTimeOffset)
        {
            return new FormattableDateTime(dateTimeOffset);
        }

        private string Format(string format, IFormatProvider formatProvider)
        {
            if (format.IsNullOrEmpty())
                return DateTimeOffset.ToString(format, formatProvider);
            format = InterpretFormat(format);
            var result = new StringBuilder();
            var position = 0;
            foreach (Match match in FormatCodeRegex.Matches(format))
            {
                if (match.Index > position)
                {
                    var nonFormatString = format.Substring(position, match.Index - position);
                    // Whitespace-only segments are copied verbatim, since a lone space given to
                    // DateTimeOffset.ToString would be read as a standard format specifier.
                    if (nonFormatString.Count(char.IsWhiteSpace) == nonFormatString.Length)
                        result.Append(nonFormatString);
                    else
                        result.Append(DateTimeOffset.ToString(nonFormatString, formatProvider));
                }

                result.Append(KeyFormat(DateTimeOffset, match.Groups["formatters"].Value, formatProvider));
                position = match.Index + match.Length;
            }

            var last = format.Substring(position);
            if (last.Length > 0)
                result.Append(DateTimeOffset.ToString(last, formatProvider));
            return result.ToString();
        }

        /// <summary>
        /// Interprets the format, and returns a regular .NET format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>a .NET format</returns>
        private static string InterpretFormat(string format)
        {
            switch (format)
            {
                // h for general date and time, with zone
                case "h":
                    // Trace: "g" prints the general date and time, then " z" reaches FormatZ with
                    // a " " prefix, which calls FormatZ on "z". That gives " UTC" at a zero offset
                    // and nothing at any other offset.
                    return "g+ z";
                // b for binary (sortable with UTC)
                case "b":
                    // "+Z" appends "Z" only when the offset is zero. The value is not converted to
                    // UTC first, so other offsets print the local clock time with no zone suffix.
                    return "yyyy-MM-ddTHH:mm:ss+Z";
                default:
                    return format;
            }
        }

        /// <summary>
        /// Gets a value indicating whether local time is 24h
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is 24h; otherwise, <c>false</c>.
        /// </value>
        public static bool Is24H => Fiber.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");

        public string ToString(string format, IFormatProvider formatProvider) => Format(format, formatProvider);

        public override string ToString() => ToString(null, null);

        public int CompareTo(FormattableDateTime other)
        {
            // A null other sorts before this instance, and CompareTo(object) turns any
            // non-FormattableDateTime into null, so it also returns 1.
            if (other == null)
                return 1;
            return DateTimeOffset.CompareTo(other.DateTimeOffset);
        }

        public int CompareTo(object obj) => CompareTo(obj as FormattableDateTime);

        private static string KeyFormat(DateTimeOffset self, string format, IFormatProvider formatProvider)
        {
            // Codes ending in z or Z take zone handling before the switch, so "z" here never
            // reaches .NET's offset specifier.
            if (format.EndsWith("Z", StringComparison.OrdinalIgnoreCase))
                return FormatZ(self, format, formatProvider);
            switch (format)
            {
                case "s":
                    return FormatS(self, formatProvider);
                case "h":
                case "hh":
                    return FormatH(self, format, formatProvider);
                default:
                    return self.ToString(format, formatProvider);
            }
        }

        /// <summary>
        /// Formats H, giving priority to 24H
        /// </summary>
        private static string FormatH(DateTimeOffset self, string format, IFormatProvider formatProvider)
        {
            // The hour style comes from the current fiber culture's short time pattern, not from
            // formatProvider. In a 24-hour culture, "hh" becomes "HH".
            var key = (Is24H ? 'H' : 'h');
            // a single-character custom format has to be escaped
            if (format != "h")
                format = format.Replace('h', key);
            else
                format = "%" + key;
            return self.ToString(format, formatProvider);
        }

        private static string FormatS(DateTimeOffset self, IFormatProvider formatProvider)
        {
            // Whole seconds since 1970-01-01 UTC, truncated toward zero by the long cast. For
            // example, 1970-01-01T00:01:30Z gives "90".
            return ((long)(self.ToUniversalTime() - ((DateTimeOffset)new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds).ToString(formatProvider);
        }

        private static string FormatZ(DateTimeOffset self, string format, IFormatProvider formatProvider)
        {
            // For a code such as "HHz", the prefix "HH" is formatted normally and " z" is handled
            // recursively, giving e.g. "14 UTC" at offset zero.
            var formatPrefix = format.Substring(0, format.Length - 1);
            var formatLastChar = format.Substring(format.Length - 1);
            if (formatPrefix == "")
            {
                if (self.Offset == TimeSpan.Zero)
                {
                    // "Z" yields the letter Z and "z" yields "UTC". A non-zero offset yields an
                    // empty string, so no zone text appears.
                    return formatLastChar == "Z" ? "Z" : "UTC";
                }
                return "";
            }
            else if (formatPrefix == " ")
            {
                var encodedEnd = KeyFormat(self, formatLastChar, formatProvider);
                if (encodedEnd.Length>0)
                    return $" {encodedEnd}";
                return encodedEnd;
            }
            else
                return $"{self.ToString(formatPrefix, formatProvider)}{KeyFormat(self, " " + formatLastChar, formatProvider)}";
        }
    }
}
