using GalrozaOne.Log;

namespace GalrozaOne.Backup.Core.Report;

/// <summary>
/// The errors and warnings met by the parts of one report. Each item (a session, a quota, an account…) counts once
/// for a kind, even when several parts record it.
/// </summary>
public class ReportErrors
{
    private readonly Dictionary<(object Source, ReportErrorsKind Kind), (Log9Level Level, long Count)> records = new();

    /// <summary>
    /// Records <paramref name="count"/> problems of <paramref name="level"/> about <paramref name="source"/>.
    /// </summary>
    public void Record(Log9Level level, object source, ReportErrorsKind kind, long count = 1)
    {
        if (count <= 0 || level <= Log9Level.Information)
            return;
        lock (records)
            records[(source, kind)] = (level, count);
    }

    /// <summary>
    /// The count of problems by level.
    /// </summary>
    public IDictionary<Log9Level, long> Errors
    {
        get
        {
            lock (records)
                return records.Values.GroupBy(r => r.Level).ToDictionary(g => g.Key, g => g.Sum(r => r.Count));
        }
    }
}
