/*
 * Builds one transfer record for each log session, where a session is the set of log entries that
 * share a group and an account name. Split groups the entries, takes each session's first backup
 * or restore start entry and skips sessions with no start or with a start after the cutoff. It
 * then reads the session's first end entry and first metrics entry into the record. Get yields the
 * records lazily, and GetOrderedByAccount groups them by account, each group sorted by start time.
 */
using GalrozaOne.Collections;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Security;
using static GalrozaOne.Core.ValueInstance;
using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.Values;
using System.Diagnostics;

namespace GalrozaOne.Backup.Core.Report.Model;

[DebuggerDisplay("{AccountName.Name}: {Start} -> {End}")]
public class Transfer : IAccountModel
{
    public AccountName AccountName { get; }
    public DateTimeOffset Start { get; }
    public DateTimeOffset? End { get; }
    public Log9Level EndLevel { get; }
    public Log9Event EndEvent { get; }
    public EntriesValue? AnalyzedEntries { get; }
    public EntriesValue? ProcessedEntries { get; }
    public SizeValue? ProcessedSize { get; }
    public SizeValue? TransferredSize { get; }
    public EntriesValue? ArchivedEntries { get; }
    public EntriesValue? WarningProcessedEntries { get; }
    public EntriesValue? ErroneousProcessedEntries { get; }

    private Transfer(
        AccountName accountName, DateTimeOffset start, DateTimeOffset? end, Log9Level? endLevel, Log9Event startEvent,
        Log9Event? endEvent,
        EntriesValue? analyzedEntries, EntriesValue? processedEntries,
        SizeValue? processedSize, SizeValue? transferredSize, EntriesValue? archivedEntries,
        EntriesValue? warningProcessedEntries, EntriesValue? erroneousProcessedEntries)
    {
        Start = start;
        End = end;
        // A session with no end entry reports Information as its end level.
        EndLevel = endLevel ?? Log9Level.Information;
        AnalyzedEntries = analyzedEntries;
        ProcessedEntries = processedEntries;
        ProcessedSize = processedSize;
        TransferredSize = transferredSize;
        ArchivedEntries = archivedEntries;
        WarningProcessedEntries = warningProcessedEntries;
        ErroneousProcessedEntries = erroneousProcessedEntries;
        // With no end entry, the end event comes from the start event: a backup start, or any
        // descendant of it, gives the backup no-end event, and every other start gives the restore
        // one.
        EndEvent = endEvent ?? (startEvent.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentStartBackup) ? CoreEvent9.TransferAssessmentEndBackupNoEnd : CoreEvent9.TransferAssessmentEndRestoreNoEnd);
        AccountName = accountName;
    }

    /// <summary>
    /// Split is an iterator, so each enumeration of the result splits the log again.
    /// </summary>
    public static IEnumerable<Transfer> Get(ReportData report) => Split(report.Log9Entries, report.To);

    public static Dictionary<AccountName, IOrderedEnumerable<Transfer>> GetOrderedByAccount(ReportData report)
        => Get(report).GroupBy(a => a.AccountName).ToDictionary(a => a.Key, a => a.OrderBy(b => b.Start));

    private static IEnumerable<Transfer> Split(IReadOnlyCollection<Log9Entry> log9Entries, DateTimeOffset? to)
    {
        // Entries without a group all use this one instance as their group key.
        var noGroup = new Log9Group(Log9Group.None);
        // Inside an iterator this check runs only when enumeration starts, not when Get is called.
        if (log9Entries is null)
            yield break;
        // Determine sessions, using group+account
        foreach (var group in log9Entries.GroupBy(a => (
            a.Group ?? noGroup,
                    ((AnyValue<AccountName>)Account.TryGet(a)).Value
        )))
        {
            var startEntry = group.OfType(CoreEvent9.TransferAssessmentStartBackup, CoreEvent9.TransferAssessmentStartRestore).FirstOrDefault();
            if (startEntry is null) continue;
            // A null cutoff keeps every session, and a start exactly at the cutoff is kept.
            if (to != null && startEntry.Time > to) continue;
            var endEntry = group.OfType(CoreEvent9.TransferAssessmentEnds).FirstOrDefault();
            var metricsEntry = group.OfType(CoreEvent9.TransferAssessmentMetrics).FirstOrDefault();
            // With no metrics entry, metrics may be null, and then every counter and size below
            // stays null.
            var metrics = TransferSessionMetrics.TryCreate(metricsEntry);

            // Item2 of the key is the account name that the entries were grouped by.
            yield return new(group.Key.Item2, startEntry.Time,
                endEntry?.Time, endEntry?.Level,
                startEntry.Event, endEntry?.Event,
                metrics?.AnalyzedEntriesCount,
                metrics?.ProcessedEntriesCount,
                metrics?.ProcessedSize,
                metrics?.TransferredSize,
                metrics?.ArchivedEntriesCount,
                metrics?.WarningProcessedEntriesCount,
                metrics?.ErroneousProcessedEntriesCount);
        }
    }
}
