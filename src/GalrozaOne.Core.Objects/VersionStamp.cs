/*
 * Turns a fixed timestamp, or the given time if it fails to parse, into a 10.5 version whose build
 * and revision encode local date and time.
 */
using System;
using System.Globalization;

internal static class VersionStamp
{
#pragma warning disable SCS0018
    public static Version ToBuildVersion(DateTime utcDateTime)
    {
        var buildDate = DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture,
            DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out var parsedBuildDate)
            ? parsedBuildDate
            : utcDateTime;
        var localDateTime = buildDate.ToLocalTime();
        // Counts months since the start of 2009. For example, local month 3 of year 2010, day 5,
        // 09:05 gives 15, build 1505 and revision 905.
        var buildNumber = localDateTime.Month + (localDateTime.Year - 2009) * 12;
        return new Version(
            10,
            5,
            localDateTime.Day + buildNumber * 100,
            localDateTime.Hour * 100 + localDateTime.Minute);
    }
}
