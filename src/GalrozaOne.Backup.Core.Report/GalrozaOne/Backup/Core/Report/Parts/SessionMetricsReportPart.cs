/*
 * Turns the transfer-assessment metrics log entry of a backup session into named report
 * parameters: entry counts and sizes per category, error and warning flags, and totals.
 * LoadMarkdown returns null when no metrics entry exists and otherwise defers to the base class.
 * PrepareData reads the same first metrics entry through TransferSessionMetrics.Create, fills
 * namedParameters and records the error and warning counts in reportErrors. The isContinuous flag
 * is set whether or not a metrics entry was found.
 */
using System.Globalization;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using GalrozaOne.Values;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Session metrics report part
/// </summary>
public class SessionMetricsReportPart : ReportPart
{
    /// <summary>
    /// A single session-level requirement on the TransferAssessment event, built once per instance
    /// and returned by Requirements.
    /// </summary>
    private readonly IEnumerable<ReportPartRequirement> _requirements = new[]
    {
        new ReportPartRequirement(CoreEvent9.TransferAssessment, ReportPartRequirementType.Session)
    };

    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    /// <inheritdoc />
    protected override string? LoadMarkdown(ReportData data, IDictionary<string, object?> namedParameters, CultureInfo cultureInfo)
    {
        // This is the same lookup PrepareData uses, so markdown is only produced when that method
        // will have metrics to fill in.
        if (data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentMetrics) == null)
            return null;

        return base.LoadMarkdown(data, namedParameters, cultureInfo);
    }

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object?> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        var log9Entry = data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentMetrics);
        if (log9Entry != null)
        {
            var sessionMetrics = TransferSessionMetrics.Create(log9Entry);
            var zeroEntries = new EntriesValue(0);
            var zeroSize = new SizeValue(0);
            // Up-to-date entries are those analyzed but neither processed nor failed; a null error
            // count counts as zero. For example, 100 analyzed, 30 processed and 5 erroneous gives
            // 65.
            namedParameters["upToDateEntries"] =  sessionMetrics.AnalyzedEntriesCount - sessionMetrics.ProcessedEntriesCount - (sessionMetrics.ErroneousProcessedEntriesCount ?? zeroEntries);
            // Added entries combine the New and ReCreated transfer kinds; a kind absent from the
            // dictionary counts as zero, so the sum is always defined.
            namedParameters["addedEntries"] = sessionMetrics.ProcessedEntriesCounts.TryGetOrNew(Event9Transfer.New, _ => zeroEntries) + sessionMetrics.ProcessedEntriesCounts.TryGetOrNew(Event9Transfer.ReCreated, _ => zeroEntries);
            // Processed and transferred sizes are summed over the same New and ReCreated kinds as
            // the added-entries count, each defaulting to zero.
            namedParameters["addedProcessedSize"] = sessionMetrics.ProcessedSizes.TryGetOrNew(Event9Transfer.New, _ => zeroSize) + sessionMetrics.ProcessedSizes.TryGetOrNew(Event9Transfer.ReCreated, _ => zeroSize);
            namedParameters["addedTransferredSize"] = sessionMetrics.TransferredSizes.TryGetOrNew(Event9Transfer.New, _ => zeroSize) + sessionMetrics.TransferredSizes.TryGetOrNew(Event9Transfer.ReCreated, _ => zeroSize);
            // Updated entries combine the Changed and Corrupted kinds, with
            // the same zero default.
            namedParameters["updatedEntries"] = sessionMetrics.ProcessedEntriesCounts.TryGetOrNew(Event9Transfer.Changed, _ => zeroEntries) + sessionMetrics.ProcessedEntriesCounts.TryGetOrNew(Event9Transfer.Corrupted, _ => zeroEntries);
            // These sizes use the same Changed and Corrupted pairing as updatedEntries, so the
            // updated count and its sizes cover the same kinds.
            namedParameters["updatedProcessedSize"] = sessionMetrics.ProcessedSizes.TryGetOrNew(Event9Transfer.Changed, _ => zeroSize) + sessionMetrics.ProcessedSizes.TryGetOrNew(Event9Transfer.Corrupted, _ => zeroSize);
            namedParameters["updatedTransferredSize"] = sessionMetrics.TransferredSizes.TryGetOrNew(Event9Transfer.Changed, _ => zeroSize) + sessionMetrics.TransferredSizes.TryGetOrNew(Event9Transfer.Corrupted, _ => zeroSize);
            namedParameters["archivedEntries"] = sessionMetrics.ArchivedEntriesCount;
            namedParameters["erroneousEntries"] = sessionMetrics.ErroneousProcessedEntriesCount;
            namedParameters["warningEntries"] = sessionMetrics.WarningProcessedEntriesCount;
            // A missing error count is treated like zero, so the flag is true both when no count
            // was logged and when it is 0.
            namedParameters["noErroneousEntry"] = sessionMetrics.ErroneousProcessedEntriesCountValue == null || sessionMetrics.ErroneousProcessedEntriesCountValue == 0;
            namedParameters["noWarningEntry"] = sessionMetrics.WarningProcessedEntriesCountValue == null || sessionMetrics.WarningProcessedEntriesCountValue == 0;
            namedParameters["totalEntries"] = sessionMetrics.AnalyzedEntriesCount;
            namedParameters["totalProcessedSize"] = sessionMetrics.ProcessedSize;
            namedParameters["totalTransferredSize"] = sessionMetrics.TransferredSize;
            // The error count is always recorded, as 0 when absent. The warning count below is
            // recorded only when one was logged.
            reportErrors.Record(Log9Level.Error, log9Entry, ReportErrorsKind.Processing, sessionMetrics.ErroneousProcessedEntriesCountValue ?? 0);
            if (sessionMetrics.WarningProcessedEntriesCount != null)
                reportErrors.Record(Log9Level.Warning, log9Entry, ReportErrorsKind.Processing, sessionMetrics.WarningProcessedEntriesCountValue ?? 0);
        }
        // Runs outside the metrics branch, so the flag is set even for sessions without a metrics
        // entry.
        namedParameters["isContinuous"] = data.Log9Entries.OfType(CoreEvent9.TransferAssessmentStartBackupContinuous).Any();
    }
}
