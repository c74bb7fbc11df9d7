/*
 * Builds the agent's version from a fixed build timestamp, or from the given start time if that
 * timestamp cannot be parsed.
 */
#region

using System.Globalization;

#endregion

internal static class VersionFactory
{
    public static Version CreateVersion(DateTime startDateTime)
    {
        var dateTime = DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture,
            DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out var buildDateTime)
            ? buildDateTime
            : startDateTime;
        var localDateTime = dateTime.ToLocalTime();
        // Third part is the day plus 100 times the months since 2009 began; the fourth is
        // hour*100+minute, so 14:07 gives 1407.
        return new Version(10,
            5,
            localDateTime.Day + ((localDateTime.Month + (localDateTime.Year - 2009) * 12) * 100),
            (localDateTime.Hour * 100) + localDateTime.Minute);
    }
}
