/*
 * Reads and writes the brand's settings through a shared configuration stack, each property
 * mapping to one "Branding.*" key and falling back to a built-in value when the stack holds none.
 * Text and flag settings pass straight through the stack. URL settings are stored as literals
 * turned into Urish. Colors are stored as hex strings and read as 24-bit RGB. The download root is
 * built into a Uri on each read. Report logos are read from a file system passed in by the caller,
 * and a separate method reads the logo embedded in this assembly.
 */
#region using

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Drawing;
using GalrozaOne.IO.FS9;

#endregion

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Configuration of the brand: names, contacts, colors, download server and report e-mail ("Branding.*" keys).
/// </summary>
public class BrandingConfiguration : IBranding
{
    /// <summary>
    /// The configuration stack.
    /// </summary>
    protected readonly ConfigurationStack ConfigurationStack;

    /// <summary>
    /// The fallbacks returned when the stack holds no value for a key. As constants, their values
    /// are copied into other assemblies at their build, so those assemblies only see a change after
    /// they are rebuilt.
    /// </summary>
    public const string BrandNameDefault = "Galroza One";
    public const string ProductNameDefault = "Galroza One backup";
    public const string DownloadServerRootDefault = "https://download.galroza.one/";
    public const string ConsoleUrlDefault = "https://console.galroza.one/";
    public const string ReportEmailDefault = "report@galroza.one";

    /// <summary>
    /// Initializes a new instance of the <see cref="BrandingConfiguration"/> class.
    /// </summary>
    /// <param name="configurationStack">The configuration stack.</param>
    public BrandingConfiguration(ConfigurationStack configurationStack)
        => ConfigurationStack = configurationStack;

    /// <summary>
    /// The Get… form returns the value together with its source, so a caller can tell a configured
    /// value from the default. The flags go to the stack as they are; the property below reads only
    /// the value, with default flags.
    /// </summary>
    public ConfigurationSourcedValue<string> GetBrandName(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Branding.BrandName", BrandNameDefault, flags);
    public string BrandName { get => GetBrandName().Value; set => ConfigurationStack.Set("Branding.BrandName", value); }

    public ConfigurationSourcedValue<string> GetProductName(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Branding.ProductName", ProductNameDefault, flags);
    public string ProductName { get => GetProductName().Value; set => ConfigurationStack.Set("Branding.ProductName", value); }

    /// <summary>
    /// The type argument is given because a null default alone leaves the type unknown; the
    /// property is null when nothing is configured.
    /// </summary>
    public string SupportPhone { get => ConfigurationStack.Get<string>("Branding.SupportPhone", null).Value; set => ConfigurationStack.Set("Branding.SupportPhone", value); }

    public bool DisplaySupportPhone { get => ConfigurationStack.Get("Branding.DisplaySupportPhone", true).Value; set => ConfigurationStack.Set("Branding.DisplaySupportPhone", value); }

    public string RawSupportEmail { get => ConfigurationStack.Get<string>("Branding.SupportEmail", null).Value; set => ConfigurationStack.Set("Branding.SupportEmail", value); }

    /// <summary>
    /// GetHelpLink builds its links on this setting; its default is null.
    /// </summary>
    public Urish SupportUrl { get => GetUrish("Branding.SupportUrl", null); set => SetUrish("Branding.SupportUrl", value); }

    public Urish RemoteControlUrl { get => GetUrish("Branding.RemoteControlUrl", null); set => SetUrish("Branding.RemoteControlUrl", value); }

    public bool DisplayRemoteControlUrl { get => ConfigurationStack.Get("Branding.DisplayRemoteControlUrl", false).Value; set => ConfigurationStack.Set("Branding.DisplayRemoteControlUrl", value); }

    /// <summary>
    /// Unlike the other URL settings, this one has a non-null default literal.
    /// </summary>
    public Urish ConsoleUrl { get => GetUrish("Branding.ConsoleUrl", ConsoleUrlDefault); set => SetUrish("Branding.ConsoleUrl", value); }

    /// <summary>
    /// Root of the download server (products, updates).
    /// </summary>
    public Uri DownloadServerRoot
    {
        // A new Uri is built on every read; a stored literal that Uri can't parse as an absolute
        // URI makes this getter throw UriFormatException.
        get => new(ConfigurationStack.Get("Branding.DownloadServerRoot", DownloadServerRootDefault).Value);
        // A null Uri is passed on as a null literal.
        set => ConfigurationStack.Set("Branding.DownloadServerRoot", value?.ToString());
    }

    public string ReportEmail { get => ConfigurationStack.Get("Branding.ReportEmail", ReportEmailDefault).Value; set => ConfigurationStack.Set("Branding.ReportEmail", value); }

    /// <summary>
    /// No default, so this is null unless configured.
    /// </summary>
    public string ReportEmailDomain { get => ConfigurationStack.Get<string>("Branding.ReportEmailDomain", null).Value; set => ConfigurationStack.Set("Branding.ReportEmailDomain", value); }

    #region Colors

    /// <summary>
    /// Defaults are given as 24-bit RGB integers and go through GetColor, which also handles a
    /// stored value that is missing or can't be parsed.
    /// </summary>
    public RgbColor PrimaryHueLightColor { get => GetColor("Branding.PrimaryHueLightColor", 0x7986CB); set => SetColor("Branding.PrimaryHueLightColor", value); }
    public RgbColor PrimaryHueLightForegroundColor { get => GetColor("Branding.PrimaryHueLightForegroundColor", 0x000000); set => SetColor("Branding.PrimaryHueLightForegroundColor", value); }
    public RgbColor PrimaryHueMidColor { get => GetColor("Branding.PrimaryHueMidColor", 0x3F51B5); set => SetColor("Branding.PrimaryHueMidColor", value); }
    public RgbColor PrimaryHueMidForegroundColor { get => GetColor("Branding.PrimaryHueMidForegroundColor", 0xFFFFFF); set => SetColor("Branding.PrimaryHueMidForegroundColor", value); }
    public RgbColor PrimaryHueDarkColor { get => GetColor("Branding.PrimaryHueDarkColor", 0x303F9F); set => SetColor("Branding.PrimaryHueDarkColor", value); }
    public RgbColor PrimaryHueDarkForegroundColor { get => GetColor("Branding.PrimaryHueDarkForegroundColor", 0xFFFFFF); set => SetColor("Branding.PrimaryHueDarkForegroundColor", value); }
    public RgbColor SecondaryAccentColor { get => GetColor("Branding.SecondaryAccentColor", 0xFF4081); set => SetColor("Branding.SecondaryAccentColor", value); }
    public RgbColor SecondaryAccentForegroundColor { get => GetColor("Branding.SecondaryAccentForegroundColor", 0xFFFFFF); set => SetColor("Branding.SecondaryAccentForegroundColor", value); }

    /// <summary>
    /// These severity and priority colors have no setter and are not part of IBranding, so only the
    /// configuration stack can change them.
    /// </summary>
    public RgbColor OKSeverityColor => GetColor("Branding.OKSeverityColor", 0x4CAF50);
    public RgbColor WarningSeverityColor => GetColor("Branding.WarningSeverityColor", 0xFF9800);
    public RgbColor ErrorSeverityColor => GetColor("Branding.ErrorSeverityColor", 0xF44336);
    public RgbColor FailureSeverityColor => GetColor("Branding.FailureSeverityColor", 0xB71C1C);
    public RgbColor NoPriorityColor => GetColor("Branding.NoPriorityColor", 0x9E9E9E);
    public RgbColor MinorPriorityColor => GetColor("Branding.MinorPriorityColor", 0xFFC107);
    public RgbColor MajorPriorityColor => GetColor("Branding.MajorPriorityColor", 0xFF5722);
    public RgbColor CriticalPriorityColor => GetColor("Branding.CriticalPriorityColor", 0xD50000);

    #endregion

    #region Report logo

    /// <summary>
    /// The folder of the brand's files in the keyrings file system.
    /// </summary>
    public EntryPath BrandDirectory => "Branding".ToRelativePath();

    /// <summary>
    /// The name of the report logo file, before its extension.
    /// </summary>
    public string ReportLogoBaseName => "ReportLogo";

    /// <summary>
    /// The extension must carry its dot: ".png" gives Branding/ReportLogo.png.
    /// </summary>
    public EntryPath GetReportLogoPath(string extension) => BrandDirectory / (ReportLogoBaseName + extension);

    /// <summary>
    /// The brand's report logo (base64) and its extension, read from the keyrings file system; nulls when there is none.
    /// </summary>
    public (string Logo, string Extension) GetBase64Logo(IFileSystem9 fileSystem)
    {
        // A missing file system or brand folder gives (null, null) rather than an error.
        if (fileSystem == null || !fileSystem.Exists(BrandDirectory))
            return (null, null);
        // The match is a case-insensitive prefix, so "reportlogo.svg" and also "ReportLogoOld.png"
        // both match. When several files match, the first in GetChildren's order wins.
        var logoPath = fileSystem.GetChildren(BrandDirectory)
            .FirstOrDefault(p => p.Name.StartsWith(ReportLogoBaseName, StringComparison.OrdinalIgnoreCase));
        if (logoPath == null)
            return (null, null);
        // The whole file is read into memory. Path.GetExtension gives ".png" for "ReportLogo.png"
        // and "" for a name with no dot.
        return (System.Convert.ToBase64String(fileSystem.Read(logoPath)), Path.GetExtension(logoPath.Name));
    }

    /// <summary>
    /// The product's own logo (base64), shipped in this assembly, and its extension.
    /// </summary>
    public (string Logo, string Extension) GetGetBase64DefaultLogo()
    {
        // The name must match the embedded resource exactly; a missing resource gives a null
        // stream, which is turned into (null, null).
        using var stream = typeof(BrandingConfiguration).Assembly.GetManifestResourceStream("GalrozaOne.Core.Configuration.DefaultLogo.svg");
        if (stream == null)
            return (null, null);
        // The resource stream is copied into memory to get the byte array that base64 encoding
        // needs.
        using var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);
        return (System.Convert.ToBase64String(memoryStream.ToArray()), ".svg");
    }

    #endregion

    /// <summary>
    /// The help page of a topic on the brand's support site (the site itself for an empty topic).
    /// </summary>
    public Uri GetHelpLink(string topic)
    {
        // With no support URL the result is null, whatever the topic.
        var supportUri = SupportUrl?.Uri;
        if (supportUri == null || string.IsNullOrEmpty(topic))
            return supportUri;
        // Relative resolution: if the support URL has no trailing slash, the topic replaces its
        // last path segment; with a trailing slash, the topic is appended.
        return new Uri(supportUri, topic);
    }

    private Urish GetUrish(string key, string defaultValue) => Urish.FromLiteral(ConfigurationStack.Get(key, defaultValue).Value);

    private void SetUrish(string key, Urish value) => ConfigurationStack.Set(key, value?.ToString());

    private RgbColor GetColor(string key, int defaultRgb)
    {
        var literal = ConfigurationStack.Get<string>(key, null).Value;
        // TrimStart accepts both "#FF4081" and "FF4081", giving 0xFF4081. A "0x" prefix is not
        // accepted by HexNumber parsing, so it falls back to the default.
        if (literal != null && int.TryParse(literal.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
            return RgbColor.From24(rgb);
        return RgbColor.From24(defaultRgb);
    }

    /// <summary>
    /// The color is stored as the hex string from RgbColor.ToHexString.
    /// </summary>
    private void SetColor(string key, RgbColor value) => ConfigurationStack.Set(key, value.ToHexString(false));
}
