using System;
using System.Globalization;

namespace GalrozaOne.Utility;

/// <summary>
/// <see cref="DateTimeOffset"/> helpers.
/// </summary>
public static class DateTimeOffsetUtility
{
    /// <summary>
    /// Parses an ISO 8601 date, keeping its offset; null when the text is null or not such a date.
    /// </summary>
    public static DateTimeOffset? TryParseIso(string? literal)
    {
        if (string.IsNullOrWhiteSpace(literal))
            return null;
        return DateTimeOffset.TryParse(literal.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dateTimeOffset)
            ? dateTimeOffset
            : null;
    }

    /// <summary>
    /// Tells whether the expiry date is reached; null when there is no expiry.
    /// </summary>
    public static bool? IsExpired(DateTimeOffset? expiry, DateTimeOffset now)
        => expiry.HasValue ? expiry.Value <= now : null;

    /// <summary>
    /// Formats as ISO 8601 with offset, with the given number of second fraction digits.
    /// </summary>
    public static string ToIsoString(this DateTimeOffset dateTimeOffset, int fractionDigits = 3)
    {
        var format = "yyyy-MM-ddTHH:mm:ss" + (fractionDigits > 0 ? "." + new string('f', Math.Min(fractionDigits, 7)) : "") + "zzz";
        return dateTimeOffset.ToString(format, CultureInfo.InvariantCulture);
    }
}
