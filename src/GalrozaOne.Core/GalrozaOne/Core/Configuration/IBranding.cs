using GalrozaOne.Drawing;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// The branding of a brand: names, contacts, colors and report e-mail, as the console edits them
    /// (<c>BrandingPreferences</c>) and as the configuration holds them (<see cref="BrandingConfiguration"/>).
    /// </summary>
    public interface IBranding
    {
        string BrandName { get; set; }
        string ProductName { get; set; }
        string SupportPhone { get; set; }
        bool DisplaySupportPhone { get; set; }
        string RawSupportEmail { get; set; }
        Urish SupportUrl { get; set; }
        Urish RemoteControlUrl { get; set; }
        bool DisplayRemoteControlUrl { get; set; }
        Urish ConsoleUrl { get; set; }
        RgbColor PrimaryHueLightColor { get; set; }
        RgbColor PrimaryHueLightForegroundColor { get; set; }
        RgbColor PrimaryHueMidColor { get; set; }
        RgbColor PrimaryHueMidForegroundColor { get; set; }
        RgbColor PrimaryHueDarkColor { get; set; }
        RgbColor PrimaryHueDarkForegroundColor { get; set; }
        RgbColor SecondaryAccentColor { get; set; }
        RgbColor SecondaryAccentForegroundColor { get; set; }
        string ReportEmail { get; set; }
        string ReportEmailDomain { get; set; }
    }
}
