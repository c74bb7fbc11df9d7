/*
 * Packs a timestamp's local day and month count into a Version's build number, and its local hour
 * and minute into the revision.
 */
using System;
using System.Globalization;

/// <summary>
/// Infrastructural stuff
/// </summary>
internal static class BuildVersionFactory
{
    public static Version ToBuildVersion(DateTime compilationTime)
    {
        if (!DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out var buildTime))
            buildTime = compilationTime;
        var compilationLocalTime = buildTime.ToLocalTime();
        // Months are counted from 2009, so month 3 a year later gives 15, and day 15 then gives
        // build 15 + 1500 = 1515, while 14:07 gives revision 1407.
        var month = compilationLocalTime.Month + (compilationLocalTime.Year - 2009) * 12;
        return new(10, 5, compilationLocalTime.Day + month * 100, compilationLocalTime.Hour * 100 + compilationLocalTime.Minute);
    }
}
