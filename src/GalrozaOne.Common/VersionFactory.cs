/*
 * Converts a timestamp into a Version whose build number encodes the date and whose revision
 * encodes the time of day.
 */
using System;
using System.Runtime.CompilerServices;
using System.Globalization;

/// <summary>
/// Build information provider
/// </summary>
internal static class VersionFactory
{
    /// <summary>
    /// Gets the render version.
    /// </summary>
    /// <returns>The version.</returns>
    public static Version ToVersion(this DateTime lastModified)
    {
        // The embedded string is parsed first, and lastModified is used only when that parse
        // fails.
        if (!DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out var version))
            version = lastModified;
        var localVersion = version.ToLocalTime();
        // andSoOn grows by 12 per year and 1 per month; multiplied by 100, it leaves the lowest
        // two build digits for the day.
        var andSoOn = (localVersion.Month + (localVersion.Year - 2009) * 12);
        // The revision is Hour * 100 + Minute, so 14:07 local time gives 1407.
        var renderVersion = new Version(10, 5, localVersion.Day + andSoOn * 100, localVersion.Hour * 100 + localVersion.Minute);
        return renderVersion;
    }
}
