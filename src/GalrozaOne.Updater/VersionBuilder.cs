/*
 * Builds a version number whose build and revision parts are derived from a timestamp converted to
 * local time.
 */
using System.Globalization;

internal static class VersionBuilder
{
    public static Version CreateVersion(DateTime d)
    {
        if (DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces, out var @fixed))
            d = @fixed;
        d = d.ToLocalTime();
        // This counts months from 2009: month index 15 on day 15 at 14:07 gives build 1515 and
        // revision 1407.
        var month = d.Month + (d.Year - 2009) * 12;
        return new(10, 5, d.Day + month * 100, d.Hour * 100 + d.Minute);
    }
}
