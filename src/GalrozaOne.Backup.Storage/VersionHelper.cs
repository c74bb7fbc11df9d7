using System;
using System.Globalization;

/// <summary>
/// Helps computing version from date/time
/// </summary>
internal static class VersionHelper
{
    /// <summary>
    /// Get version from date.
    /// </summary>
    /// <param name="dateTime">The date time, used when the build date/time is not available.</param>
    /// <returns></returns>
    public static Version CreateVersion(DateTime dateTime)
    {
        // The embedded timestamp is used when it parses; only otherwise is the given dateTime
        // used, and either is shown in local time.
        var buildDateTime = (DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out var parsedDateTime)
                ? parsedDateTime
                : dateTime).ToLocalTime();
        var years = buildDateTime.Year - 2009;
        var monthFromYears = buildDateTime.Month + years * 12;
        // Months since 2009 times 100 plus the day, e.g. 2026-12-02 gives (12+17*12)*100+2 =
        // 21602.
        var revision = buildDateTime.Day + monthFromYears * 100;
        // Hour and minute as HHMM, e.g. 11:36 gives 1136, assuming local time stays at +01:00.
        var build = buildDateTime.Hour * 100 + buildDateTime.Minute;
        return new Version(10, 5, revision, build);
    }
}
