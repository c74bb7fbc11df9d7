using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Core;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Report;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// A class that puts link in the report
/// </summary>
/// <seealso cref="Part" />
public class SessionConsoleLinkReportPart : ReportPart
{
    /// <summary>
    /// Gets the list of required requirements: events and or event descriptors
    /// </summary>
    /// <returns></returns>
    public override IEnumerable<ReportPartRequirement> Requirements => [];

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
        // The link is only offered when every transfer assessment entry names the same account and
        // group; otherwise no parameter is set.
        var reportReference = GetReportReference(data);
        if (reportReference == null)
            return;
        namedParameters["reportLink"] = $"https://app.console.example/activity?sessionId={reportReference.Group}&account={reportReference.AccountName:q}";
    }

    private static ReportReference GetReportReference(ReportData data)
    {
        // Entries missing a group or an account are dropped before deduplication, so a session
        // whose other entries all share one pair still yields a link.
        var references = data.Log9Entries.OfType(CoreEvent9.TransferAssessment)
            .Select(la => new { Log9Entry = la, la.Group })
		    .Where(ah => ah.Group != null)
            .Select(a => new { item = a, Host = GalrozaOne.Core.ValueInstance.Account.TryGet(a.Log9Entry) })
		    .Where(a => a.Host != null)
            .Select(a => new ReportReference(a.Host.Value, a.item.Group))
            .Distinct()
            .Read();
        // Zero pairs or two or more distinct pairs both give null, since a single link cannot
        // point to several sessions.
        if (references.Count != 1)
            return null;
        return references.Single();
    }

    /// <summary>
    /// Loads the markdown.
    /// </summary>
    /// <returns></returns>
    protected override string LoadMarkdown(ReportData data, IDictionary<string, object> namedParameters, CultureInfo cultureInfo)
    {
        // Without "reportLink" the part renders nothing, which keeps the template from showing an
        // empty link.
        return !namedParameters.ContainsKey("reportLink") ? null : base.LoadMarkdown(data, namedParameters, cultureInfo);
    }

}
