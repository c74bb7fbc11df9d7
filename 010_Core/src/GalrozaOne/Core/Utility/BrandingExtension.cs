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
            // This call resolves to the extension method itself, because it has the same signature
            // as the caller, so it recurses until the stack overflows unless IBranding declares an
            // instance CopyFrom that takes precedence.
            to.CopyFrom(from);
        }

        /// <summary>
        /// Gets supported email
        /// </summary>
        /// <param name="from">From.</param>
        /// <returns></returns>
        public static string GetSupportEmail(this IBranding from) => from.GetSupportEmail();
    }
}
