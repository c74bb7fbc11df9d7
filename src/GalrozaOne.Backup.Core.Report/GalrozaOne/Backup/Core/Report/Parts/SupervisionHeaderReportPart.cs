/*
 * Supplies the report period's start and end as the from and to template parameters, converted
 * with ToFormattable. This part declares no data requirements.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// From and To
/// </summary>
// ReSharper disable once InconsistentNaming
public class SupervisionHeaderReportPart : ReportPart
{
    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements
    {
        get { return Array.Empty<ReportPartRequirement>(); }
    }

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object?> namedParameters, ReportErrors reportErrors, double percent, System.Globalization.CultureInfo cultureInfo)
    {
        // Percent, errors and culture are ignored, so the output depends only on data.From and
        // data.To.
        namedParameters["from"] = data.From.ToFormattable();
        namedParameters["to"] = data.To.ToFormattable();
    }
}
