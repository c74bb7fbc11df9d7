/*
 * Bundles a set of entry version events with a date and a force flag, and adds helpers that
 * compare retention operations by their enum order.
 */
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.IO.FS9;
using System.Diagnostics;

namespace GalrozaOne.Core.Backup9.Retention;

[DebuggerDisplay("{DebugLiteral}")]
public class PurgeSchedule9
{
    public readonly IReadOnlyList<EntryVersionEvent> EntryVersions;
    public readonly DateTime Date;
    public readonly bool Force;

    public PurgeSchedule9(IEnumerable<EntryVersionEvent> entryVersions, DateTime date, bool force)
    {
        // ToArray enumerates the input once here, so the schedule keeps its own fixed list.
        EntryVersions = entryVersions.ToArray();
        Date = date;
        Force = force;
    }
    
    // ReSharper disable once UnusedMember.Local
    private string DebugLiteral => $"{Date} --> {string.Join(", ", EntryVersions.Select(a=>a.Version))}";
}

public static class RetentionOperationExtensions
{
    public static RetentionOperation Raise(this RetentionOperation operation, RetentionOperation level)
    {
        // Returns the larger of the two, so raising never lowers an operation: None raised to a
        // higher level becomes that level.
        if (operation <= level) return level;
        return operation;
    }

    /// <summary>
    /// Any value ordered above None counts as a purge.
    /// </summary>
    public static bool IsPurge(this RetentionOperation operation) => operation > RetentionOperation.None;
}
