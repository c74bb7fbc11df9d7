/*
 * Builds a 10.5.x.y version from a commit time, encoding the local date and time into the last two
 * parts.
 */
using System.Globalization;

internal static class BuildVersionFactory
{
    public static Version CreateBuildVersion(DateTime commitTime)
    {
        DateTime gitTime;
        if (DateTime.TryParseExact("{Version.CommitTimeIso}", "o", CultureInfo.InvariantCulture,
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
                DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out gitTime))
            commitTime = gitTime;
        var localTs = commitTime.ToLocalTime();
        // E.g. 2024-03-15 14:07 local: month age 3+15*12=183, build 15+18300=18315, revision 1407.
        var monthAge = localTs.Month + (localTs.Year - 2009) * 12;
        return new(10, 5, localTs.Day + monthAge * 100, localTs.Hour * 100 + localTs.Minute);
    }
}
