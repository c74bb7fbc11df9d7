using System;
using System.Globalization;

/// <summary>
/// Version from build time
/// </summary>
static class VersionBuilder
{
    /// <summary>
    /// Converts time to version; for non-release versions only.
    /// </summary>
    /// <param name="buildTime">The best guess of build time.</param>
    /// <returns></returns>
    public static Version BuildVersion(DateTime buildTime)
    {
        DateTime lastBuild;
        // The fixed date is used whenever it parses, and buildTime is only a fallback.
        lastBuild = DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces, out var d) ? d : buildTime;
        var time = lastBuild.ToLocalTime();
        // The month count starts in 2009, e.g. March 2026 gives 3 + 17 * 12 = 207, so the build
        // field is 207 * 100 + day, and 14:05 gives revision 1405.
        var monthInYear = time.Month + (time.Year - 2009) * 12;
        return new Version(
            10,
            5,
            time.Day + monthInYear * 100,
            time.Hour * 100 + time.Minute);
    }
}
