/*
 * Derives report parameters describing which selection sets a session involved, read from the
 * first selection-sets-involved log entry. Sets without a label get a localized default label.
 */
using System.Globalization;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Values;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Session selection sets report 
/// </summary>
public class SessionSelectionSetsReportPart : ReportPart
{
    private readonly IEnumerable<ReportPartRequirement> _requirements = new[]
    {
        new ReportPartRequirement(CoreEvent9.TransferAssessmentSelectionSets, ReportPartRequirementType.Session)
    };

    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object?> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        // The null-conditional chain yields null when the entry is missing or carries no
        // SelectionSetsValue.
        var selectionSetsInvolvedEntry = data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentSelectionSetsInvolved)?.TryGet<SelectionSetsValue>()?.Value;
        // With no entry, the session is reported as covering all selection sets. The two flags are
        // exact opposites.
        var selectionSetsInvolved = selectionSetsInvolvedEntry?.AllSets ?? true;
        namedParameters["allSelectionSets"] = selectionSetsInvolved;
        namedParameters["specificSelectionSets"] = !selectionSetsInvolved;
        // Unlabeled sets are replaced by a summary that keeps their ID and color but takes the
        // localized default label. The list is null when no sets were logged.
        namedParameters["selectionSets"] = selectionSetsInvolvedEntry?.Sets?.Select(s => s.Label.IsNullOrEmpty()
            ? new SelectionSetSummary(s.ID, LocalizedResource.GetLocalizedString(() => SessionSelectionSetsLocales.DefaultLabel), s.Color)
            : s).ToArray();
    }
}
