/// <summary>
/// Turns an embedded round-trip timestamp, or the fallback if parsing fails, into version 10.5 with
/// date and time packed into build and revision.
/// </summary>
internal static class BuildVersion
{
    public static System.Version GetBuildVersion(System.DateTime fallbackDate)
    {
        System.DateTime
            buildDate;
        if (System.DateTime.TryParseExact(
            "2026-12-02T11:36:47.0000000+01:00",
            "o",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite |
            System.Globalization.DateTimeStyles.AllowInnerWhite | System.Globalization.DateTimeStyles.AssumeLocal,
            out
            var
            parsedDate))
            buildDate = parsedDate;
        else
            buildDate = fallbackDate;

        System.DateTime localDate = buildDate.ToLocalTime();
        // Counts months from the start of 2009, so March 2010 gives 3 + 12 = 15.
        int months = localDate.Month + (localDate.Year - 2009) * 12;
        // For 7 March 2010 at 14:05 this gives build 7 + 1500 = 1507 and revision 1405.
        return new System.Version(10, 5, localDate.Day + months * 100, localDate.Hour * 100 + localDate.Minute);
    }
}
