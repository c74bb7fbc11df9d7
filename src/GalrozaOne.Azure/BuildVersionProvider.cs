/*
 * Builds a Version 10.4.build.revision from an embedded build timestamp string, using the
 * buildTime argument only when that string does not parse.
 */
using System;
using System.Globalization;

/// <summary>
/// Computes a version number from the build date
/// </summary>
static class BuildVersionProvider
{
    private const string assemblyBuildDate = "2025-06-23T15:32:09.0000000+02:00";

    public static Version ToBuildVersion(DateTime buildTime)
    {
        var timeToTell = DateTime.TryParseExact(assemblyBuildDate, "o", CultureInfo.InvariantCulture,
                                 DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal,
                                 out var parsed)
            ? parsed
            : buildTime;
        timeToTell = timeToTell.ToLocalTime();
        // Day d of month m in year y gives build d + 100 * (m + 12 * (y - 2009)), and a time of
        // 15:32 gives revision 1532.
        var monthOffet = timeToTell.Month + (timeToTell.Year - 2009) * 12;
        return new Version(10, 4, timeToTell.Day + monthOffet * 100, timeToTell.Hour * 100 + timeToTell.Minute);
    }
}
