/*
 * Lists the backup sessions of the report period as table rows. For each account in scope, every
 * transfer that started at or after data.From becomes one dictionary of formatted values, with the
 * account's display name only on the account's first row. Each row also records the transfer's
 * closing level and its erroneous entry count with ReportErrors. The rows are published under
 * "sessions".
 */
using System.Globalization;
using GalrozaOne.Backup.Core.Report.Model;
using GalrozaOne.Core.Log;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Utility;
using GalrozaOne.Values;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Supervision Sessions Report Part
/// </summary>
/// <seealso cref="GalrozaOne.Backup.Core.Report.ReportPart" />
public class SupervisionSessionsReportPart : ReportPart
{
    /// <summary>
    /// Transfer assessment events over the report interval are what Transfer.GetOrderedByAccount
    /// groups per account.
    /// </summary>
    private readonly IEnumerable<ReportPartRequirement> _requirements =
    [
        new ReportPartRequirement(ReportPartRequirementType.AccountAndDescendants),
        new ReportPartRequirement(CoreEvent9.TransferAssessment, ReportPartRequirementType.Interval),
    ];

    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        var transfersByAccount = Transfer.GetOrderedByAccount(data);

        var sessions = new List<IDictionary<string, object>>();
        foreach (var accountName in data.AccountNames)
        {
            // Accounts with no transfers add no rows.
            if (!transfersByAccount.TryGetValue(accountName, out var transfers))
                continue;
            // Reset for each account; AddSessionLine clears it after the first row, so the
            // account's later rows show an invisible placeholder instead of the name.
            var isFirstLine = true;
            // Transfers that started before data.From are left out of the table.
            foreach (var transfer in transfers.Where(t => t.Start >= data.From))
                AddSessionLine(sessions, data, reportErrors, transfer, ref isFirstLine, cultureInfo);
        }

        namedParameters["sessions"] = sessions;
    }

    private static void AddSessionLine(List<IDictionary<string, object>> sessions, ReportData reportData, ReportErrors reportErrors,
        Transfer transfer, ref bool isFirstLine, CultureInfo cultureInfo)
    {
        // Values a transfer lacks, such as the end, duration or counters of an unfinished
        // transfer, are shown as "-".
        const string NA = "-";
        object naFormatted = NA;
        var warnings = new List<string>();
        var errors = new List<string>();
        var failures = new List<string>();
        var endLevel = transfer.EndLevel;
        var log9EventDescriptor = Log9Event.TryGet<Log9EventDescriptor>(((Log9EventID)transfer.EndEvent).ID);
        var log9Level = log9EventDescriptor == null ? null : new Log9Level?(log9EventDescriptor.Level);
        // The end event's description is listed only when the transfer's end level equals the
        // level its descriptor declares. An unknown descriptor gives null, which never matches.
        // Levels other than Warning, Error or Failure have no list, so the ?. drops the message.
        if (endLevel == log9Level)
            GetLevelMessages(transfer.EndLevel, warnings, errors, failures)?.Add(transfer.EndEvent.GetDescription(cultureInfo));

        // Absent counters count as 0. A count of 0 or less is shown as the invisible placeholder,
        // and noErroneousEntries shows "-" only when both counts are exactly 0.
        var erroneousEntries = transfer.ErroneousProcessedEntries?.Value ?? 0;
        var warningEntries = transfer.WarningProcessedEntries?.Value ?? 0;
        var dictionary = new Dictionary<string, object>
        {
            { "account", transfer.AccountName! },
            { "firstLineAccount", isFirstLine ? ReportPart.GetDisplayAccountName(transfer.AccountName, reportData, cultureInfo) : "\ufeff" }, // <- this ensures MD renders the line
            { "from", transfer.Start.ToFormattable() },
            { "to", transfer.End.ToFormattable() ?? naFormatted },
            { "hasDuration", transfer.End.HasValue },
            { "hasNoDuration", !transfer.End.HasValue },
            { "duration", transfer.End.HasValue ? (transfer.End - transfer.Start).RoundToMinute() : naFormatted },
            { "analyzedEntries", transfer.AnalyzedEntries ?? naFormatted },
            { "processedEntries", transfer.ProcessedEntries ?? naFormatted },
            { "processedSize", transfer.ProcessedSize ?? naFormatted },
            { "transferredSize", transfer.TransferredSize ?? naFormatted },
            { "erroneousEntries", erroneousEntries <= 0L ? (object)"\ufeff" : transfer.ErroneousProcessedEntries },
            { "warningEntries", warningEntries <= 0L ? (object)"\ufeff" : transfer.WarningProcessedEntries },
            { "noErroneousEntries", erroneousEntries == 0L && warningEntries == 0L ? naFormatted : "" },
            { "warnings", warnings },
            { "errors", errors },
            { "failures", failures },
        };
        sessions.Add(dictionary);
        isFirstLine = false;
        // Records two entries for each row: the transfer's closing level, and an Error-level
        // assessment weighted by its erroneous entry count.
        reportErrors.Record(transfer.EndLevel, transfer, ReportErrorsKind.Closing);
        reportErrors.Record(Log9Level.Error, transfer, ReportErrorsKind.Assessment, erroneousEntries);
    }

    /// <summary>
    /// Maps a level to the message list shown for it, or to null for any other level.
    /// </summary>
    private static IList<string>? GetLevelMessages(Log9Level level, IList<string> warnings, IList<string> errors, IList<string> failures)
        => level switch
        {
            Log9Level.Warning => warnings,
            Log9Level.Error => errors,
            Log9Level.Failure => failures,
            _ => null
        };
}
