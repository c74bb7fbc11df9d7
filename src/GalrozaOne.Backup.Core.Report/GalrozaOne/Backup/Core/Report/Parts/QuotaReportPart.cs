/*
 * Fills the report's named parameters with storage quota figures for the first account in the
 * report data, using the latest measured and allowed quota events. Used, allowed and available
 * space and their percentages are written when known, with "-" standing in for values that cannot
 * be computed. The quota's use level is then recorded as an assessment in the report errors.
 */
using System.Collections.Generic;
using System.Globalization;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using GalrozaOne.Backup.Core.Report.Model;
using GalrozaOne.Backup.Core.Report.Utility;
using GalrozaOne.Dimensional;
using GalrozaOne.Values;
using NumericValue = GalrozaOne.Dimensional.NumericValue<long>;

namespace GalrozaOne.Backup.Core.Report.Parts;

public class QuotaReportPart : ReportPart
{
    private readonly IEnumerable<ReportPartRequirement> _requirements =
    [
        new ReportPartRequirement(CoreEvent9.QuotaMeasured, ReportPartRequirementType.Latest),
        new ReportPartRequirement(CoreEvent9.QuotaAllowed, ReportPartRequirementType.Latest),
    ];

    public QuotaReportPart() { }

    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    protected override void PrepareData(ReportData data, IDictionary<string, object> namedParameters,
        ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        var quotas = Quota.GetLatest(data);
        // Only the first account state is looked up, so the quota shown belongs to that account
        // alone; a missing entry leaves quota null and every figure unknown.
        var quota = quotas.TryGetOrDefault(data.AccountsStates[0].AccountName);
        var (usedSpace, allowedSpace) = (quota?.UsedSpace, quota?.AllowedSpace);
        var hasAllowedSpace = allowedSpace != null;
        namedParameters["hasAllowedSpace"] = hasAllowedSpace;
        namedParameters["hasUsedSpace"] = usedSpace != null;
        namedParameters["usedSpace"] = usedSpace ?? (object)"-";
        namedParameters["usedSpaceDate"] = quota?.UsedSpaceDate;
        if (hasAllowedSpace)
        {
            namedParameters["allowedSpace"] = allowedSpace;
            if (usedSpace != null)
            {
                var availableSpace = allowedSpace - usedSpace;
                namedParameters["availableSpace"] = availableSpace;
                // Both ratios are fractions of the allowed space, e.g. 25 used of 100 allowed
                // gives 0.25 used and 0.75 available.
                namedParameters["usedSpacePercent"] = (double)usedSpace.Value / allowedSpace.Value;
                namedParameters["availableSpacePercent"] = (double)availableSpace.Value / allowedSpace.Value;
            }
            else
            {
                namedParameters["availableSpace"] = "-";
                namedParameters["usedSpacePercent"] = "-";
                namedParameters["availableSpacePercent"] = "-";
            }
        }
        else
        {
            namedParameters["availableSpace"] = "-";
            namedParameters["allowedSpace"] = "-";
        }

        // An assessment is recorded only when a quota entry exists for the account.
        if (quota != null)
            reportErrors.Record(quota.UseLevel, quota, ReportErrorsKind.Assessment);
    }
}
