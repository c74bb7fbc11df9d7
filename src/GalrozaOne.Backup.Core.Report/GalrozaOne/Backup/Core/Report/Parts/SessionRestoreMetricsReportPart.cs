/*
 * Fills restore-session report parameters from the first transfer-assessment metrics log entry:
 * restored and non-restored counts, transferred size, an error flag and totals. It also records
 * the erroneous count as an assessment error. isContinuous is set even when no metrics entry
 * exists.
 */
using System.Globalization;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Log;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Restore session metrics report part
/// </summary>
public class SessionRestoreMetricsReportPart : ReportPart
{
    private readonly IEnumerable<ReportPartRequirement> _requirements = new[]
    {
        new ReportPartRequirement(CoreEvent9.TransferAssessment, ReportPartRequirementType.Session)
    };

    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object?> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        var log9Entry = data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentMetrics);
        if (log9Entry != null)
        {
            var sessionMetrics = TransferSessionMetrics.Create(log9Entry);
            // Restored entries are processed entries minus failures, and non-restored entries are
            // the rest of the analyzed ones. With 100 analyzed, 30 processed and 5 erroneous, this
            // gives 25 restored and 75 non-restored, which together make 100.
            namedParameters["restoredEntries"] = sessionMetrics.ProcessedEntriesCount - sessionMetrics.ErroneousProcessedEntriesCount;
            namedParameters["restoredTransferredSize"] = sessionMetrics.TransferredSize;
            namedParameters["nonRestoredEntries"] = sessionMetrics.AnalyzedEntriesCount - sessionMetrics.ProcessedEntriesCount + sessionMetrics.ErroneousProcessedEntriesCount;
            namedParameters["erroneousEntries"] = sessionMetrics.ErroneousProcessedEntriesCount;
            namedParameters["noErroneousEntry"] = sessionMetrics.ErroneousProcessedEntriesCount.Value == 0;
            namedParameters["totalEntries"] = sessionMetrics.AnalyzedEntriesCount;
            namedParameters["totalTransferredSize"] = sessionMetrics.TransferredSize;
            // The count is recorded under the Assessment kind, whereas the backup metrics part
            // uses Processing.
            reportErrors.Record(Log9Level.Error, log9Entry, ReportErrorsKind.Assessment, sessionMetrics.ErroneousProcessedEntriesCount.Value);
        }
        namedParameters["isContinuous"] = data.Log9Entries.OfType(CoreEvent9.TransferAssessmentStartBackupContinuous).Any();
    }
}
