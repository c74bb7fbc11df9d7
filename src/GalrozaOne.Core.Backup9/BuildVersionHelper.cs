using System;
using System.Globalization;

internal static class BuildVersionHelper
{
    /// <summary>
    /// Builds the version number as follows:
    /// - Major: 10
    /// - Minor: 5
    /// - Build: months elapsed since 2009 * 100 + days
    /// - Revision: hours * 100 + minutes
    /// </summary>
    /// <param name="buildDateTime">The date used when the build date can't be read.</param>
    /// <returns>The version</returns>
    public static System.Version ToBuildVersion(DateTime buildDateTime)
    {
        // The embedded date string takes precedence. The parameter is used only when that string
        // cannot be parsed.
        if (!DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out var t))
            t = buildDateTime;
        var buildDateTimeLocal = t.ToLocalTime();
        // Months are counted from month 0 of 2009, so January 2009 gives 1.
        var elapsedMonthsSince2009 = (buildDateTimeLocal.Month + (buildDateTimeLocal.Year - 2009) * 12);
        // Example: 15 March 2010, 14:07 local time gives 3 + 12 = 15 months. The build is 15 * 100
        // + 15 = 1515 and the revision is 14 * 100 + 7 = 1407.
        return new System.Version(10, 5, buildDateTimeLocal.Day + elapsedMonthsSince2009 * 100, buildDateTimeLocal.Hour * 100 + buildDateTimeLocal.Minute);
    }
}
