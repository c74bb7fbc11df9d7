using System;
using System.Globalization;
using JetBrains.Annotations;

static class BuildVersion
{
    /// <summary>
    /// Gets the version.
    /// The embedded build time is used when it can be parsed, otherwise the given time.
    /// </summary>
    /// <param name="buildTime">The build time.</param>
    /// <returns>Version 10.5.(day + months since 2009 * 100).(hour * 100 + minute)</returns>
    [Pure]
    public static Version ToVersion(DateTime buildTime)
    {
        DateTime actualBuildTime;
        if (DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces, out var d))
            actualBuildTime = d;
        else
            actualBuildTime = buildTime;

        var u = actualBuildTime.ToLocalTime();
        var monthCount = u.Month + ((u.Year - 2009) * 12);

        return new(10, 5, u.Day + monthCount * 100, u.Hour * 100 + u.Minute);
    }
}
