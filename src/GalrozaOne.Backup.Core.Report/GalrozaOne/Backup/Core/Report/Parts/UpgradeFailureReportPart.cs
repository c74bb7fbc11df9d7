using System.Globalization;
using GalrozaOne.Core.Update;
using GalrozaOne.Information;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Report part giving the product download link after an upgrade failure
/// </summary>
/// <seealso cref="GalrozaOne.Backup.Core.Report.ReportPart" />
public class UpgradeFailureReportPart : ReportPart
{
    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements => Array.Empty<ReportPartRequirement>();

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        // Only the branding configuration is passed; the product, channel and other arguments are
        // defaults, giving the permanent product link for this branding.
        var downloadUrl = Download.Create(default(ChannelProduct), (GalrozaOne.Net.Proxy.IProxyConfigurationProvider)null, data.BrandingConfiguration, null)
            .PermanentProductUri;
        namedParameters["downloadUrl"] = downloadUrl;
    }
}
