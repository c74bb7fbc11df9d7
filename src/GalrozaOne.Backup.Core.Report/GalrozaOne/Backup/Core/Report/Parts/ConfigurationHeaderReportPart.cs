/*
 * Declares a report part with an empty list of requirements.
 */
using GalrozaOne.Utility;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Backup.Core.Report.Parts;

public class ConfigurationHeaderReportPart : ReportPart
{
    public override IEnumerable<ReportPartRequirement> Requirements => [];
}
