using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Core.Log;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Session duration
/// </summary>
/// <seealso cref="Part" />
public class SessionDurationReportPart : ReportPart
{
    /// <summary>
    /// The requirements
    /// </summary>
		private readonly IEnumerable<ReportPartRequirement> _requirements =
    [
        new ReportPartRequirement(CoreEvent9.TransferAssessment, ReportPartRequirementType.Session)
    ];

    /// <summary>
    /// Gets the list of required requirements: events and or event descriptors
    /// </summary>
    /// <returns></returns>
    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    /// <summary>
    /// Loads the markdown.
    /// </summary>
    /// <returns></returns>
    protected override string LoadMarkdown(ReportData data, IDictionary<string, object> namedParameters, CultureInfo cultureInfo)
    {
        // "startDate" is set only when a start entry exists, so a session without a start entry
        // produces no duration section at all.
        if (!namedParameters.ContainsKey("startDate"))
            return null;
        var resourceName = GetType().Name;
        // Continuous backup sessions use a separate template, for example
        // "SessionDurationReportPart.Continuous.md" instead of "SessionDurationReportPart.md".
        if (data.Log9Entries.OfType(CoreEvent9.TransferAssessmentStartBackupContinuous).Any())
            resourceName += ".Continuous";

        return LoadTextResource($"{resourceName}.md", cultureInfo);
    }

    /// <summary>
    /// Prepares the data: given the get data, prepares the named parameters to be used in the Markdown
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="namedParameters">The named parameters.</param>
    /// <param name="reportErrors">The error appender.</param>
    /// <param name="percent">The percentage of size compared to whole report.</param>
    /// <param name="cultureInfo">The culture information.</param>
    protected override void PrepareData(ReportData data, IDictionary<string, object> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        // Only the first start and first end entries are used; any later ones are ignored.
        var startEntry = data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentStart);
        var endEntry = data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentEnds);
        if (startEntry != null)
            namedParameters["startDate"] = startEntry.Time.ToFormattable();
        // An end date can be shown without a start date, but a duration needs both.
        if (endEntry != null)
        {
            namedParameters["endDate"] = endEntry.Time.ToFormattable();
            // The difference is rounded to whole seconds, so a start at 10:00:00.4 and an end at
            // 10:05:30.9 may give 5:30 or 5:31 depending on the rounding rule.
            if (startEntry != null)
                namedParameters["duration"] = (endEntry.Time - startEntry.Time).RoundToSecond();
        }
    }
}
