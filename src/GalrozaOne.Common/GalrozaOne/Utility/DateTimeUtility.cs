using System;
using System.Globalization;

namespace GalrozaOne.Utility;

/// <summary>
/// <see cref="DateTime"/> helpers.
/// </summary>
public static class DateTimeUtility
{
    public static readonly DateTime UtcMinValue = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

    public static readonly DateTime UtcMaxValue = DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);

    /// <summary>
    /// Parses an ISO 8601 date; null when the text is null or not such a date. The result is in UTC when the text gives
    /// a zone or an offset.
    /// </summary>
    public static DateTime? TryParseIso(string? literal)
    {
        if (string.IsNullOrWhiteSpace(literal))
            return null;
        if (!DateTime.TryParse(literal.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dateTime))
            return null;
        return dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
    }

    /// <summary>
    /// Tells whether the expiry date is reached (now by default).
    /// </summary>
    public static bool IsExpired(this DateTime expiry, DateTime? now = null)
        => expiry.ToUniversalTime() <= (now ?? Time.Now.DateTimeUtc).ToUniversalTime();

    /// <summary>
    /// Tells whether the expiry date is reached (now by default); no expiry never expires.
    /// </summary>
    public static bool IsExpired(this DateTime? expiry, DateTime? now = null)
        => expiry.HasValue && expiry.Value.IsExpired(now);

    /// <summary>
    /// Converts a Unix time (seconds since 1970-01-01 UTC) to a UTC date.
    /// </summary>
    public static DateTime ToDateTime(long unixTimeSeconds)
        => DateTimeOffset.FromUnixTimeSeconds(unixTimeSeconds).UtcDateTime;

    /// <summary>
    /// Formats as ISO 8601, with the given number of second fraction digits (UTC dates end with Z).
    /// </summary>
    public static string ToIsoString(this DateTime dateTime, int fractionDigits = 3)
    {
        var format = "yyyy-MM-ddTHH:mm:ss" + (fractionDigits > 0 ? "." + new string('f', Math.Min(fractionDigits, 7)) : "");
        return dateTime.Kind switch
        {
            DateTimeKind.Utc => dateTime.ToString(format, CultureInfo.InvariantCulture) + "Z",
            DateTimeKind.Local => dateTime.ToString(format + "zzz", CultureInfo.InvariantCulture),
            _ => dateTime.ToString(format, CultureInfo.InvariantCulture)
        };
    }
}
