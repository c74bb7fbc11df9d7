using System;
using System.Globalization;

namespace GalrozaOne.Http
{
    /// <summary>
    /// Formats HTTP-compliant date
    /// </summary>
    public static class HttpDate
    {
        /// <summary>
        /// Tries to parse an HTTP-compliant literal date.
        /// </summary>
        /// <param name="literalDate">The literal date.</param>
        /// <returns></returns>
        public static DateTime? TryParse(string literalDate)
        {
            if (StringExtensions.IsEmpty(literalDate))
                return null;
            // A trailing "GMT" in any case makes the value be read as UTC; otherwise it is read as
            // local time.
            var styles = DateTimeStyles.None;
            if (literalDate.EndsWith("gmt", StringComparison.OrdinalIgnoreCase))
                styles |= DateTimeStyles.AssumeUniversal;
            // The RFC 1123 "R" pattern is tried first, then a general parse; an unparseable value
            // gives null rather than throwing.
            if (DateTime.TryParseExact(literalDate, "R", DateTimeFormatInfo.CurrentInfo, styles, out var result))
                return result;
            if (DateTime.TryParse(literalDate, DateTimeFormatInfo.CurrentInfo, styles, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Converts date to string, HTTP-compliant.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        public static string ToString(DateTime dateTime) => (dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime).ToString("R");

        /// <summary>
        /// Converts date to string, HTTP-compliant.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        public static string ToString(DateTimeOffset dateTime) => dateTime.ToString("R");
    }
}
