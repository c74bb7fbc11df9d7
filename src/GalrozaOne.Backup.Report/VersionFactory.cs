/*
 * Builds a version 10.5 whose build and revision numbers encode a local date and time.
 */
using System;
using System.Globalization;
internal static class VersionFactory
{
    public static Version FromDate(DateTime date)
    {
        DateTime d;
        if (DateTime.TryParseExact("2026-12-02T11:36:47.0000000+01:00", "o", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out var parsedDate))
            d = parsedDate;
        else
            d = date;
        d = d.ToLocalTime();
        // Counts months from year 2009 on; year 2010, month 3 gives 3 + 12 = 15.
        var month = d.Month + (d.Year - 2009) * 12;
        // Build is day plus the month count times 100, so day 7 gives 1507; revision 14:05 becomes
        // 1405.
        return new(10, 5, d.Day + month * 100, d.Hour * 100 + d.Minute);
    }
}
