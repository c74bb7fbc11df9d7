using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Core;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Utility;
using GalrozaOne.Localization;
using GalrozaOne.Log;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// A class that puts base transfer informations in report
/// </summary>
/// <seealso cref="Part" />
public class SessionHeaderReportPart : ReportPart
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
    /// Prepares the data: given the get data, prepares the named parameters to be used in the Markdown
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="namedParameters">The named parameters.</param>
    /// <param name="reportErrors">The error appender.</param>
    /// <param name="percent">The percentage of size compared to whole report.</param>
    /// <param name="cultureInfo">The culture information.</param>
    protected override void PrepareData(ReportData data, IDictionary<string, object> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        var startEntry = data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentStart);
        if (startEntry != null)
        {
            // Source, target and client OS may each be absent; missing values reach the formatter
            // as null.
            var source = GalrozaOne.Core.ValueInstance.StorageSource.TryGet(startEntry);
            var target = GalrozaOne.Core.ValueInstance.StorageTarget.TryGet(startEntry);
            var os = GalrozaOne.Core.ValueInstance.ClientOS.TryGet(startEntry);
            namedParameters["transferType"] = Log9EntryFormatter.GetDescription(startEntry,
                    source?.Value, target?.Value,
                    os?.Value.Kernel, cultureInfo)
                .ToStandaloneSentence();
        }

        // Both flags are set so the template can branch on presence or absence without negation;
        // they are always opposite.
        namedParameters["hasTransferType"] = startEntry != null;
        namedParameters["hasNoTransferType"] = startEntry == null;

        var endEntry = data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentEnds);
        if (endEntry != null)
        {
            // The metrics entry may be missing, in which case FirstOrDefault passes null to
            // FromLog9Entry.
            var metrics = TransferSessionMetrics.FromLog9Entry(data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentMetrics));
            namedParameters["transferEnd"] = Log9EntryFormatter.GetDescription(endEntry, metrics, false, true, cultureInfo);
            // The end entry's level lets the template style the outcome, such as a warning or an
            // error.
            namedParameters["transferEndLevel"] = endEntry.Level;
        }

        // Continuous backups hide the end line, while the end description is still prepared
        // whenever an end entry exists.
        namedParameters["showEnd"] = !data.Log9Entries.OfType(CoreEvent9.TransferAssessmentStartBackupContinuous).Any();
    }

    /// <summary>
    /// Determines whether data is valid for applaying this part,
    /// e.g. part requires <c>SummarizeEndSession</c> and data is doesn't contain, then it's not valid.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns>
    /// <c>true</c> if the specified data is valid; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsValidData(ReportData data)
    {
        // The whole header is skipped for sessions that have not ended, even when a start entry is
        // present.
        return data.Log9Entries.FirstOrDefault(CoreEvent9.TransferAssessmentEnds) != null;
    }
}
