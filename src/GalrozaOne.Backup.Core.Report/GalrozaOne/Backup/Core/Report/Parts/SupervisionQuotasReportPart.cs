/*
 * Builds the quota table of the supervision report. For each account in scope, up to the
 * truncation fraction, it pairs the latest quota's used and allowed space with the used space
 * summed over the account and its descendants, and records both use levels with ReportErrors. A
 * grand total is then set against the root account's allowance. LoadMarkdown depends on the
 * "quotas" key, which PrepareData sets only when the root account has a quota.
 */
using System.Collections.Immutable;
using System.Globalization;
using GalrozaOne.Backup.Core.Report.Model;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Utility;
using GalrozaOne.Values;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// The contents of the /Supervision/Quotas.md file
/// </summary>
/// <seealso cref="GalrozaOne.Backup.Core.Report.ReportPart" />
public class SupervisionQuotasReportPart : ReportPart
{
    /// <summary>
    /// Requests the account and its descendants plus the latest quota event per account;
    /// PrepareData reads these through Quota.GetLatest.
    /// </summary>
    private readonly IEnumerable<ReportPartRequirement> _requirements =
    [
        new ReportPartRequirement(ReportPartRequirementType.AccountAndDescendants),
        new ReportPartRequirement(CoreEvent9.Quota, ReportPartRequirementType.Latest),
    ];

    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    /// <inheritdoc />
    protected override string? LoadMarkdown(ReportData data, IDictionary<string, object> namedParameters, CultureInfo cultureInfo)
    {
        // normal behavior
        if (namedParameters.ContainsKey("quotas"))
            return base.LoadMarkdown(data, namedParameters, cultureInfo);
        // Without "quotas" no markdown is loaded and null is returned instead.
        return null;
    }

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        var quotas = Quota.GetLatest(data);
        var allQuotaList = new List<IDictionary<string, object>>();
        long usedSpace = 0;
        var accountNameList = data.AccountNames.ToImmutableArray();
        namedParameters["isTruncated"] = !percent.IsEqualTo(1);
        // Only the first (int)(count × percent) accounts are listed, so 10 accounts at 0.55 give 5
        // rows; any percent other than 1 flags the table as truncated.
        foreach (var accountName in accountNameList.Take((int)(accountNameList.Length * percent)))
        {
            // An account with no quota event still gets a row, with null used and allowed space.
            if (!quotas.TryGetValue(accountName, out var quota))
                quota = new Quota(accountName, null, null);
            reportErrors.Record(quota.UseLevel, quota, ReportErrorsKind.Self);
            var quotaData = quota.GetNamedParameters(cultureInfo);
            // sum
            var allAccountsUsedSize = quotas
                .Where(pair => pair.Key.IsSelfOrDescendant(accountName))
                .Sum(pair => pair.Value.UsedSpace?.Value ?? 0);
            // Sums the used space of every quota whose account is this one or a descendant,
            // counting a null used space as 0, and compares it with this account's own allowance;
            // A using 5 with child B using 3 gives a total of 8.
            var quotaAndDescendants = new Quota(accountName, allAccountsUsedSize, quota.AllowedSpace);
            quotaAndDescendants.GetNamedParameters(quotaData, cultureInfo, "total");
            reportErrors.Record(quotaAndDescendants.UseLevel, quotaAndDescendants, ReportErrorsKind.Self);

            allQuotaList.Add(quotaData);
            // Adds only each listed account's own used space, so descendants count once, through
            // their own rows.
            usedSpace += quota.UsedSpace?.Value ?? 0L;
        }

        var rootAccountName = data.AccountsStates[0].AccountName;
        // Without a root quota the method returns before setting "quotas", so the errors above
        // stay recorded but LoadMarkdown returns null.
        if (!quotas.TryGetValue(rootAccountName, out var rootQuota))
            return;
        namedParameters["quotas"] = allQuotaList;
        // The grand total has no account name, and its parameters go straight into namedParameters
        // rather than into a row.
        var totalQuota = new Quota(null, usedSpace, rootQuota.AllowedSpace);
        totalQuota.GetNamedParameters(namedParameters, cultureInfo);
    }
}
