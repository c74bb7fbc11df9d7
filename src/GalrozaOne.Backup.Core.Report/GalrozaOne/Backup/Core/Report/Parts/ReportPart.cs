using System.Globalization;
using System.Text;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Markdown;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// A part of a report: the data it needs, the named parameters it prepares from the report data and the markdown
/// template (embedded resource "&lt;part type name&gt;.md" beside the part) it fills with them, through the markdown
/// pre-processor ("{{name:format}}" values, "#@ list > item … @#" repeated blocks).
/// A template line starting with "# " is the report title: it is given apart and left out of the body.
/// </summary>
public abstract class ReportPart
{
    /// <summary>
    /// The data this part needs.
    /// </summary>
    public abstract IEnumerable<ReportPartRequirement> Requirements { get; }

    /// <summary>
    /// Whether this part gives an attachment (<see cref="GetReportAttachment"/>).
    /// </summary>
    public virtual bool HasAttachment => false;

    /// <summary>
    /// Tells whether the data is enough for a report; a report is not made when a part refuses its data.
    /// </summary>
    public virtual bool IsValidData(ReportData data) => true;

    /// <summary>
    /// Gives the attachment of this part, or null.
    /// </summary>
    public virtual ReportAttachment GetReportAttachment(PrilanixApi9Client prilanixApiClient, ReportData data, CultureInfo cultureInfo, int maximumSize, string attachmentPassword) => null;

    /// <summary>
    /// Gives the markdown of this part (null when it shows nothing), ending with a line break, and its title line (null when it has none).
    /// </summary>
    /// <param name="data">The report data.</param>
    /// <param name="percent">The share of the content to show (1.0: all), lowered when the report is too large.</param>
    /// <param name="cultureInfo">The culture.</param>
    /// <param name="reportErrors">The errors of the whole report, where this part records its own.</param>
    public (string Markdown, string Title) GetMarkdown(ReportData data, double percent, CultureInfo cultureInfo, ReportErrors reportErrors)
    {
        var namedParameters = new Dictionary<string, object>((IDictionary<string, object>)data.NamedParameters ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
        PrepareData(data, namedParameters, reportErrors, percent, cultureInfo);
        var template = LoadMarkdown(data, namedParameters, cultureInfo);
        if (template == null)
            return (null, null);
        var markdown = MarkdownPreProcessor.Evaluate(template, namedParameters, cultureInfo);
        string title = null;
        var body = new StringBuilder();
        foreach (var line in markdown.Replace("\r\n", "\n").Split('\n'))
        {
            if (title == null && line.StartsWith("# ", StringComparison.Ordinal))
                title = line.Substring(2).Trim();
            else
                body.AppendLine(line);
        }
        var bodyText = body.ToString().Trim();
        // a blank line after the part, so that its last paragraph doesn't run into the next part
        return (bodyText.Length == 0 ? null : bodyText + Environment.NewLine, title);
    }

    /// <summary>
    /// Sets the named parameters of the template from the report data.
    /// </summary>
    protected virtual void PrepareData(ReportData data, IDictionary<string, object> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
    }

    /// <summary>
    /// Loads the markdown template of this part; null shows nothing.
    /// </summary>
    protected virtual string LoadMarkdown(ReportData data, IDictionary<string, object> namedParameters, CultureInfo cultureInfo)
        => LoadTextResource(GetType().Name + ".md", cultureInfo);

    /// <summary>
    /// Loads a text resource beside this part's type.
    /// </summary>
    protected string LoadTextResource(string name, CultureInfo cultureInfo)
    {
        using var stream = OpenResource(name, cultureInfo);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Opens the binary resource named after this part's type with the given extension (".xlsx").
    /// </summary>
    protected Stream OpenBinaryRelativeResource(string extension, CultureInfo cultureInfo)
        => OpenResource(GetType().Name + extension, cultureInfo);

    /// <summary>
    /// Opens a resource beside this part's type, the culture's own one ("Name.fr.md") when there is one.
    /// </summary>
    private Stream OpenResource(string name, CultureInfo cultureInfo)
    {
        var type = GetType();
        var extension = Path.GetExtension(name);
        var baseName = name.Substring(0, name.Length - extension.Length);
        for (var culture = cultureInfo; culture != null && culture.Name.Length > 0; culture = culture.Parent)
            if (type.Assembly.GetManifestResourceStream(type, $"{baseName}.{culture.Name}{extension}") is { } localized)
                return localized;
        return type.Assembly.GetManifestResourceStream(type, name)
               ?? throw new FileNotFoundException($"No resource {type.Namespace}.{name}");
    }

    /// <summary>
    /// Gives the account name as markdown: its common name (when known) and the account name.
    /// </summary>
    public static string GetDisplayAccountName(AccountName accountName, ReportData reportData, CultureInfo cultureInfo)
    {
        if (accountName == null)
            return string.Empty;
        var commonName = reportData?.AccountStatesByName?.TryGetValue(accountName, out var accountState) == true ? accountState.CommonName : null;
        if (string.IsNullOrWhiteSpace(commonName))
            return $"**{accountName}**";
        return $"**{commonName}** ({accountName})";
    }
}
