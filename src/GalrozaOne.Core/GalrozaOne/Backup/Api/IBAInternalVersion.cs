/*
 * Turns a timestamp into version 10.5.build.revision, packing elapsed months and the day into
 * build, and hour and minute into revision.
 */
using System;

namespace GalrozaOne.Backup.Api;

/// <summary>
/// Computes the internal version from the build date
/// </summary>
internal static class IBAInternalVersion
{
    public static Version GetIBAInternalVersion(DateTime buildDate)
    {
        // The fixed embedded timestamp wins whenever it parses; buildDate is used only if parsing
        // fails.
        var date = DateTime.TryParseExact(
            "2026-12-02T11:36:47.0000000+01:00",
            "o",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite | System.Globalization.DateTimeStyles.AllowInnerWhite | System.Globalization.DateTimeStyles.AssumeLocal,
            out var d) ? d : buildDate;

        var localDate = date.ToLocalTime();
        // Example: one year past the base year, month 3, day 5, 14:07 gives month 15, build 1505,
        // revision 1407.
        var month = localDate.Month + ((localDate.Year - 2009) * 12);
        return new Version(10, 5, localDate.Day + month * 100, localDate.Hour * 100 + localDate.Minute);
    }
}
