/// <summary>
/// Builds a 10.3 version from the embedded build timestamp, or from the given date if that fails to
/// parse, in local time.
/// </summary>
internal static class BuildVersion {
    public static System.Version ToVersion(System.DateTime date) {
        const string buildDate = "2024-10-23T15:33:20.0000000+02:00";
        System.DateTime source, parsed;
        if (System.DateTime.TryParseExact(buildDate, "o", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite | System.Globalization.DateTimeStyles.AllowInnerWhite | System.Globalization.DateTimeStyles.AssumeLocal, out parsed))
            source = parsed;
        else
            source = date;
        System.DateTime local = source.ToLocalTime();
        // Day 5 of month 3 in 2010 gives 3 + 12 = 15 months, so build 1505.
        int monthIndex = local.Month + (local.Year - 2009) * 12;
        return new System.Version(10, 3, local.Day + (monthIndex * 100), ((local.Hour * 100) + local.Minute));
    }
}
