/*
 * Copies a fixed set of branding properties from one IBranding onto another: brand and product
 * names, support contacts, URLs, theme colors and report email settings. GetSupportEmail returns
 * RawSupportEmail unchanged, so the raw and returned support email are the same value.
 */
using GalrozaOne.Core.Configuration;

namespace GalrozaOne.Core.Utility
{
    /// <summary>
    /// Utility extension methods for branding
    /// </summary>
    public static class BrandingExtension
    {

        /// <summary>
        /// Copies information from specified branding object
        /// </summary>
        /// <param name="to">To.</param>
        /// <param name="from">From.</param>
        public static void CopyFrom(this IBranding to, IBranding from)
        {
            // Both arguments are dereferenced without checks, so a null source or target throws. A
            // property added to IBranding is not carried over unless an assignment is added here.
            to.BrandName = from.BrandName;
            to.ProductName = from.ProductName;
            to.SupportPhone = from.SupportPhone;
            to.DisplaySupportPhone = from.DisplaySupportPhone;
            // The raw value is copied as is; GetSupportEmail later reads this same field back.
            to.RawSupportEmail = from.RawSupportEmail;
            to.SupportUrl = from.SupportUrl;
            to.RemoteControlUrl = from.RemoteControlUrl;
            to.DisplayRemoteControlUrl = from.DisplayRemoteControlUrl;
            to.ConsoleUrl = from.ConsoleUrl;
            // Colors come as pairs of a hue and its foreground, and both halves of each pair are
            // copied so the target's pairs stay matched.
            to.PrimaryHueLightColor = from.PrimaryHueLightColor;
            to.PrimaryHueLightForegroundColor = from.PrimaryHueLightForegroundColor;
            to.PrimaryHueMidColor = from.PrimaryHueMidColor;
            to.PrimaryHueMidForegroundColor = from.PrimaryHueMidForegroundColor;
            to.PrimaryHueDarkColor = from.PrimaryHueDarkColor;
            to.PrimaryHueDarkForegroundColor = from.PrimaryHueDarkForegroundColor;
            to.SecondaryAccentColor = from.SecondaryAccentColor;
            to.SecondaryAccentForegroundColor = from.SecondaryAccentForegroundColor;
            to.ReportEmail = from.ReportEmail;
            to.ReportEmailDomain = from.ReportEmailDomain;
        }

        /// <summary>
        /// Gets supported email
        /// </summary>
        /// <param name="from">From.</param>
        /// <returns></returns>
        public static string GetSupportEmail(this IBranding from) => from.RawSupportEmail;
    }
}
