using GalrozaOne.Core.Configuration;
using GalrozaOne.Drawing;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Branding preferences
/// </summary>
[DataContract(Name = "BrandingPreferences")]
public class BrandingPreferences : IBranding
{
    /// <summary>
    /// Plain data holder behind IBranding. No setter validates or normalizes its input, so null or
    /// empty strings and URLs pass through to whoever renders the branding.
    /// </summary>
    private string _brandName;
    private string _productName;
    private string _supportPhone;
    /// <summary>
    /// Display flags are kept apart from the values they govern. A phone number can be stored while
    /// hidden, and clearing the flag leaves the number in place.
    /// </summary>
    private bool _displaySupportPhone;
    /// <summary>
    /// The address is stored exactly as given. Nothing in this class parses or checks it.
    /// </summary>
    private string _rawSupportEmail;
    private Urish _supportUrl;
    private Urish _remoteControlUrl;
    /// <summary>
    /// Default false, so a remote control URL stays hidden until this flag is explicitly set, even
    /// when the URL itself is present.
    /// </summary>
    private bool _displayRemoteControlUrl;
    private Urish _consoleUrl;
    /// <summary>
    /// The colors come in background and foreground pairs (light, mid, dark, accent). Change one
    /// member of a pair and its partner together, or text may lose contrast against its background.
    /// </summary>
    private RgbColor _primaryHueLightColor;
    private RgbColor _primaryHueLightForegroundColor;
    private RgbColor _primaryHueMidColor;
    private RgbColor _primaryHueMidForegroundColor;
    private RgbColor _primaryHueDarkColor;
    private RgbColor _primaryHueDarkForegroundColor;
    private RgbColor _secondaryAccentColor;
    private RgbColor _secondaryAccentForegroundColor;
    /// <summary>
    /// ReportEmail names one address, while ReportEmailDomain applies to reports for all hosts. The
    /// two are independent fields, and nothing here derives one from the other.
    /// </summary>
    private string _reportEmail;
    private string _reportEmailDomain;
    /// <summary>
    /// The array is handed out and stored by reference. A caller that edits the returned bytes
    /// changes this object's logo too.
    /// </summary>
    private byte[] _reportLogo;
    /// <summary>
    /// Expected to include the leading dot, for example ".png". The logo bytes and this extension
    /// are separate fields, so keep them in step when either changes.
    /// </summary>
    private string _reportLogoExtension;

    /// <summary>
    /// Gets the brand name.
    /// </summary>
    /// <value>
    /// The brand name.
    /// </value>
    [DataMember(Name = nameof(BrandName))]
    public string BrandName { get => _brandName; set => _brandName = value; }

    /// <summary>
    /// Gets the product name.
    /// </summary>
    /// <value>
    /// The product name.
    /// </value>
    [DataMember(Name = nameof(ProductName))]
    public string ProductName { get => _productName; set => _productName = value; }

    /// <summary>
    /// Gets the support phone; will appear as a (tel:) HYPERLINK
    /// </summary>
    /// <value>
    /// The support phone.
    /// </value>
    [DataMember(Name = nameof(SupportPhone))]
    public string SupportPhone { get => _supportPhone; set => _supportPhone = value; }

    /// <summary>
    /// Shows or hides support phone
    /// </summary>
    [DataMember(Name = nameof(DisplaySupportPhone))]
    public bool DisplaySupportPhone { get => _displaySupportPhone; set => _displaySupportPhone = value; }

    /// <summary>
    /// Gets the raw support email.
    /// </summary>
    /// <value>
    /// The raw support email.
    /// </value>
    [DataMember(Name = nameof(RawSupportEmail))]
    public string RawSupportEmail { get => _rawSupportEmail; set => _rawSupportEmail = value; }

    /// <summary>
    /// Gets the support URL.
    /// </summary>
    /// <value>
    /// The support URL.
    /// </value>
    [DataMember(Name = nameof(SupportUrl))]
    public Urish SupportUrl { get => _supportUrl; set => _supportUrl = value; }

    /// <summary>
    /// Gets the remote control URL.
    /// </summary>
    /// <value>
    /// The remote control URL.
    /// </value>
    [DataMember(Name = nameof(RemoteControlUrl))]
    public Urish RemoteControlUrl { get => _remoteControlUrl; set => _remoteControlUrl = value; }

    /// <summary>
    /// Shows or hides remote control URL
    /// </summary>
    [DataMember(Name = nameof(DisplayRemoteControlUrl))]
    public bool DisplayRemoteControlUrl { get => _displayRemoteControlUrl; set => _displayRemoteControlUrl = value; }

    /// <summary>
    /// Gets the console URL.
    /// </summary>
    /// <value>
    /// The console URL.
    /// </value>
    [DataMember(Name = nameof(ConsoleUrl))]
    public Urish ConsoleUrl { get => _consoleUrl; set => _consoleUrl = value; }

    #region Colors

    /// <summary>
    /// Gets the primary hue light color.
    /// </summary>
    /// <value>
    /// The color of the primary hue light.
    /// </value>
    [DataMember(Name = nameof(PrimaryHueLightColor))]
    public RgbColor PrimaryHueLightColor
    {
        get => _primaryHueLightColor;
        set => _primaryHueLightColor = value;
    }

    /// <summary>
    /// Gets the primary hue light foreground color.
    /// </summary>
    /// <value>
    /// The color of the primary hue light foreground.
    /// </value>
    [DataMember(Name = nameof(PrimaryHueLightForegroundColor))]
    public RgbColor PrimaryHueLightForegroundColor
    {
        get => _primaryHueLightForegroundColor;
        set => _primaryHueLightForegroundColor = value;
    }

    /// <summary>
    /// Gets the primary hue mid color.
    /// </summary>
    /// <value>
    /// The color of the primary hue mid.
    /// </value>
    [DataMember(Name = nameof(PrimaryHueMidColor))]
    public RgbColor PrimaryHueMidColor
    {
        get => _primaryHueMidColor;
        set => _primaryHueMidColor = value;
    }

    /// <summary>
    /// Gets the primary hue mid foreground color.
    /// </summary>
    /// <value>
    /// The color of the primary hue mid foreground.
    /// </value>
    [DataMember(Name = nameof(PrimaryHueMidForegroundColor))]
    public RgbColor PrimaryHueMidForegroundColor
    {
        get => _primaryHueMidForegroundColor;
        set => _primaryHueMidForegroundColor = value;
    }

    /// <summary>
    /// Gets the primary hue dark color.
    /// </summary>
    /// <value>
    /// The color of the primary hue dark.
    /// </value>
    [DataMember(Name = nameof(PrimaryHueDarkColor))]
    public RgbColor PrimaryHueDarkColor
    {
        get => _primaryHueDarkColor;
        set => _primaryHueDarkColor = value;
    }

    /// <summary>
    /// Gets the primary hue dark foreground color.
    /// </summary>
    /// <value>
    /// The color of the primary hue dark foreground.
    /// </value>
    [DataMember(Name = nameof(PrimaryHueDarkForegroundColor))]
    public RgbColor PrimaryHueDarkForegroundColor
    {
        get => _primaryHueDarkForegroundColor;
        set => _primaryHueDarkForegroundColor = value;
    }

    /// <summary>
    /// Gets the secondary accent color.
    /// </summary>
    /// <value>
    /// The color of the secondary accent.
    /// </value>
    [DataMember(Name = nameof(SecondaryAccentColor))]
    public RgbColor SecondaryAccentColor
    {
        get => _secondaryAccentColor;
        set => _secondaryAccentColor = value;
    }

    /// <summary>
    /// Gets the secondary accent foreground color.
    /// </summary>
    /// <value>
    /// The color of the secondary accent foreground.
    /// </value>
    [DataMember(Name = nameof(SecondaryAccentForegroundColor))]
    public RgbColor SecondaryAccentForegroundColor
    {
        get => _secondaryAccentForegroundColor;
        set => _secondaryAccentForegroundColor = value;
    }

    #endregion

    /// <summary>
    /// Gets the report email.
    /// </summary>
    /// <value>
    /// The report email.
    /// </value>
    [DataMember(Name = nameof(ReportEmail))]
    public string ReportEmail { get => _reportEmail; set => _reportEmail = value; }

    /// <summary>
    /// Gets the report email domain. This domain is used to generate reports for all hosts.
    /// </summary>
    /// <value>
    /// The report email domain.
    /// </value>
    [DataMember(Name = nameof(ReportEmailDomain))]
    public string ReportEmailDomain { get => _reportEmailDomain; set => _reportEmailDomain = value; }

    /// <summary>
    /// Gets the report logo.
    /// </summary>
    /// <value>
    /// The report logo.
    /// </value>
    [DataMember(Name = nameof(ReportLogo))]
    public byte[] ReportLogo { get => _reportLogo; set => _reportLogo = value; }

    /// <summary>
    /// Gets the report logo extension.
    /// </summary>
    /// <value>
    /// The report logo extension (including .).
    /// </value>
    [DataMember(Name = nameof(ReportLogoExtension))]
    public string ReportLogoExtension { get => _reportLogoExtension; set => _reportLogoExtension = value; }
}
