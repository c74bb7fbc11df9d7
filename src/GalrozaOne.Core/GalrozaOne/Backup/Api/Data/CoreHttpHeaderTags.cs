namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Mostly used to communicate exceptions
    /// </summary>
    public static class CoreHttpHeaderTags {
        /// <summary>
        /// Error connecting to this?
        /// </summary>
        public const string ErrorConnectingToTag = "X-GalrozaOne-Core-Error-Connecting-To";

        /// <summary>
        /// Tells which type or error we encounter
        /// </summary>
        public const string ErrorTypeTag = "X-GalrozaOne-Core-Error";

        /// <summary>
        /// Error type when connecting to filesystem
        /// </summary>
        public const string ErrorTypeFilesystemConnection = "Filesystem-Connection";

        /// <summary>
        /// Error type when connecting to Agent
        /// </summary>
        public const string ErrorTypeConnection = "Connection";

        /// <summary>
        /// Error type for other errors
        /// </summary>
        public const string ErrorTypeOther = "Other";
    }
}
