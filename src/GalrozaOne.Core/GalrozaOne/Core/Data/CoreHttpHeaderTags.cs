namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Tags set by the core services - return formats for some errors.
    /// </summary>
    public static class CoreHttpHeaderTags
    {
        /// <summary>
        /// The error connecting to
        /// </summary>
        public const string ErrorConnectingToTag = "X-GalrozaOne-Core-Error-Connecting-To";
        /// <summary>
        /// The error type
        /// </summary>
        public const string ErrorTypeTag = "X-GalrozaOne-Core-Error";
        /// <summary>
        /// Filesystem connection error - probably authentication - BACKWARD-COMPATIBILITY CONSTANT, do not use
        /// </summary>
        public const string ErrorTypeFilesystemConnection = "Filesystem-Connection";
        /// <summary>
        /// Filesystem connection error - probably authentication
        /// </summary>
        public const string ErrorTypeConnection = "Connection";
        /// <summary>
        /// Other error, more generic
        /// </summary>
        public const string ErrorTypeOther = "Other";
    }
}
