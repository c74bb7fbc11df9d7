#region usings

using System;
using System.Globalization;

#endregion

/// <summary>
/// Utility class to convert a date and time into a 4-part version
/// </summary>
internal static class BuildVersions
{
    private const string BuildDate = "2026-12-02T11:36:47.0000000+01:00";
    private const int BaseYear = 2009;

    /// <summary>
    /// Creates a version from the build date, or from the specified date time when the build date can't be read.
    /// </summary>
    /// <param name="dateTime">The date time.</param>
    /// <returns>Version 10.5.(months since base year)DD.HHmm</returns>
    public static Version CreateBuildVersion(DateTime dateTime)
    {
        // If the build date cannot be read, the caller's date is used instead.
        if (!DateTime.TryParseExact(BuildDate, "o", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces, out var buildDate))
            buildDate = dateTime;
        var localDateTime = buildDate.ToLocalTime();
        var months = localDateTime.Month + (localDateTime.Year - BaseYear) * 12;
        // For example, a local time of 2011-03-15 14:07 gives 27 months, so the version is
        // 10.5.2715.1407.
        return new Version(10, 5, localDateTime.Day + months * 100, localDateTime.Hour * 100 + localDateTime.Minute);
    }
}
