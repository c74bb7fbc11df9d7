/*
 * Sorts every enabled active account into four lists by its last transfer: no backup in the
 * period, backup with errors, backup with warnings, and clean backup. Each row carries the display
 * name, start time, and warning, error and failure counts. AddAccountParameters builds each row,
 * picks its list through GetTarget and records the outcome with ReportErrors. PrepareData then
 * publishes the lists, a has-flag for each, and hasAnyBackup.
 */
using System.Globalization;
using GalrozaOne.Backup.Core.Report.Model;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using GalrozaOne.Values;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Supervision Summary Report Part
/// </summary>
/// <seealso cref="GalrozaOne.Backup.Core.Report.ReportPart" />
public class SupervisionSummaryReportPart : ReportPart
{
    /// <summary>
    /// Requests the accounts plus transfer assessments both over the interval and as the latest per
    /// account.
    /// </summary>
    private readonly IEnumerable<ReportPartRequirement> _requirements =
    [
        new ReportPartRequirement(ReportPartRequirementType.AccountAndDescendants),
        new ReportPartRequirement(CoreEvent9.TransferAssessment, ReportPartRequirementType.Interval),
        new ReportPartRequirement(CoreEvent9.TransferAssessment, ReportPartRequirementType.Latest),
    ];

    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        var noBackup = new List<IDictionary<string, object>>();
        var backupWarnings = new List<IDictionary<string, object>>();
        var backupErrors = new List<IDictionary<string, object>>();
        var backup = new List<IDictionary<string, object>>();
        var transfersByAccount = Transfer.GetOrderedByAccount(data);
        foreach (var accountName in data.EnabledActiveAccountNames)
        {
            var transfers = transfersByAccount.TryGetOrDefault(accountName);
            // Rates only the last element of the account's list; an account with no transfers gets
            // null and lands in noBackup.
            var transfer = transfers?.Last();
            AddAccountParameters(accountName, data, transfer, reportErrors, backup, backupWarnings, backupErrors, noBackup, cultureInfo);
        }

        namedParameters["noBackup"] = noBackup;
        namedParameters["hasNoBackup"] = noBackup.Count > 0;
        namedParameters["backupWarnings"] = backupWarnings;
        namedParameters["hasBackupWarnings"] = backupWarnings.Count > 0;
        namedParameters["backupErrors"] = backupErrors;
        namedParameters["hasBackupErrors"] = backupErrors.Count > 0;
        namedParameters["backup"] = backup;
        namedParameters["hasBackup"] = backup.Count > 0;
        // Counts clean and warning backups but not backups with errors.
        namedParameters["hasAnyBackup"] = backup.Count > 0 || backupWarnings.Count > 0;
    }

    private static void AddAccountParameters(AccountName accountName, ReportData reportData, Transfer? transfer, ReportErrors reportErrors,
        List<IDictionary<string, object>> backup, List<IDictionary<string, object>> backupWarnings, List<IDictionary<string, object>> backupErrors, List<IDictionary<string, object>> noBackup, CultureInfo cultureInfo)
    {
        var erroneousEntries = transfer?.ErroneousProcessedEntries?.Value ?? 0;
        var warningEntries = transfer?.WarningProcessedEntries?.Value ?? 0;
        var dictionary = GetDictionary(accountName, reportData, transfer, warningEntries, erroneousEntries, cultureInfo);
        // No transfer, or a last transfer that started before data.From, means no backup in the
        // period; the row still shows that older transfer's start and counts.
        var noBackupTransfer = transfer == null || transfer.Start < reportData.From;
        GetTarget(transfer, warningEntries, erroneousEntries, noBackupTransfer, backup, backupWarnings, backupErrors, noBackup).Add(dictionary);
        RecordError(reportErrors, noBackupTransfer, accountName, transfer, erroneousEntries);
    }

    private static void RecordError(ReportErrors reportErrors, bool noBackupTransfer, AccountName accountName, Transfer? transfer, long erroneousEntries)
    {
        // With no backup in the period, a Warning is recorded against the account name itself and
        // no assessment is recorded.
        if (noBackupTransfer)
        {
            reportErrors.Record(Log9Level.Warning, accountName, ReportErrorsKind.Closing);
            return;
        }

        // Otherwise records the transfer's closing level and an Error assessment weighted by its
        // erroneous entry count, the same pair the sessions table records for each transfer.
        reportErrors.Record(transfer!.EndLevel, transfer, ReportErrorsKind.Closing);
        reportErrors.Record(Log9Level.Error, transfer, ReportErrorsKind.Assessment, erroneousEntries);
    }

    /// <summary>
    /// Checks run in order. No backup comes first, then errors (any erroneous entry or an end level
    /// at or above Error), then warnings (any warning entry or an end level at or above Warning),
    /// and everything else is a clean backup; for example, 0 erroneous and 2 warning entries with
    /// an end level below Warning go to backupWarnings. The transfer is dereferenced only when
    /// noBackupTransfer is false, which requires it to be non-null.
    /// </summary>
    private static IList<IDictionary<string, object>> GetTarget(Transfer? transfer, long warningEntries, long erroneousEntries, bool noBackupTransfer, List<IDictionary<string, object>> backup, List<IDictionary<string, object>> backupWarnings, List<IDictionary<string, object>> backupErrors,
        List<IDictionary<string, object>> noBackup) =>
        noBackupTransfer
            ? noBackup
            : erroneousEntries > 0L || transfer!.EndLevel >= Log9Level.Error
                ? backupErrors
                : warningEntries > 0L || transfer!.EndLevel >= Log9Level.Warning
                    ? backupWarnings
                    : backup;

    private static Dictionary<string, object> GetDictionary(AccountName accountName, ReportData reportData, Transfer? transfer, long warningEntries, long erroneousEntries, CultureInfo cultureInfo)
    {
        // Adds one to the count when the end level itself is exactly Warning or Error, so an Error
        // end with 3 erroneous entries shows 4 errors. A Failure end adds only to failures, which
        // is therefore 0 or 1.
        var warnings = (transfer != null ? (transfer.EndLevel == Log9Level.Warning ? 1 : 0) : 0) + warningEntries;
        var errors = (transfer != null ? (transfer.EndLevel == Log9Level.Error ? 1 : 0) : 0) + erroneousEntries;
        var failures = transfer == null || transfer.EndLevel != Log9Level.Failure ? 0 : 1;
        var hasFailures = failures > 0;
        // "start" holds null when there is no transfer; hasStart and hasNoStart let the template
        // choose what to show.
        var dictionary = new Dictionary<string, object>
        {
            { "account", ReportPart.GetDisplayAccountName(accountName, reportData, cultureInfo) },
            { "hasStart", transfer != null },
            { "hasNoStart", transfer == null },
            {
                "start",
                transfer == null ? null : transfer.Start.ToFormattable()
            },
            { "hasWarnings", warnings > 0L },
            { "warnings", warnings },
            { "hasErrors", errors > 0L },
            { "errors", errors },
            { "hasFailures", hasFailures },
            { "failures", failures }
        };
        return dictionary;
    }
}
