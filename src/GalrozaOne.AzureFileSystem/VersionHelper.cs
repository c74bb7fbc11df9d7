/*
 * Builds a version numbered 10.5 whose build and revision parts encode a local date and time.
 */
using System;

internal static class VersionHelper
{
    public static Version CreateVersion(DateTime datetime)
    {
        // If this fixed string parses, its value replaces the argument, so the passed datetime is
        // not used.
        if (
            DateTime.TryParseExact(
                "2026-12-02T11:36:47.0000000+01:00",
                "o",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeLocal
                    | System.Globalization.DateTimeStyles.AllowTrailingWhite
                    | System.Globalization.DateTimeStyles.AllowLeadingWhite
                    | System.Globalization.DateTimeStyles.AllowInnerWhite,
                out var d
            )
        )
        {
            datetime = d;
        }
        datetime = datetime.ToLocalTime();
        // Months are counted from 2009. For example, one year past it, month 3, day 7, 14:05 gives
        // month 15, build 1507, revision 1405.
        var month = datetime.Month + ((datetime.Year - 2009) * 12);
        var v = new Version(10, 5, (datetime.Day + (month * 100)), (datetime.Hour * 100) + datetime.Minute);
        return v;
    }
}
