using System.Globalization;

/// <summary>
/// Version utilities: from build time to software version
/// </summary>
internal static class VersionHelper
{
    /// <summary>
    /// The reference build time.
    /// </summary>
    private const string ReferenceBuildTime = "2026-12-02T11:36:47.0000000+01:00";

    /// <summary>
    /// Gets the software version from the reference build time, or from the given build time when the reference can't be parsed.
    /// </summary>
    /// <param name="buildTime">The build time.</param>
    public static Version CreateBuildVersion(DateTime buildTime)
    {
        if (!DateTime.TryParseExact(ReferenceBuildTime, "o", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite, out var dateTime))
            dateTime = buildTime;
        var localTime = dateTime.ToLocalTime();
        // Months counted from 2009, e.g. March 2026 gives 3 + 17 * 12 = 207.
        var unitMonth = localTime.Month + ((localTime.Year - 2009) * 12);
        // Build = day + month units * 100, revision = hour * 100 + minute; e.g. 2 March 2026 at
        // 11:36 gives 10.5.20702.1136.
        return new Version(10, 5, localTime.Day + (unitMonth * 100), localTime.Hour * 100 + localTime.Minute);
    }
}
