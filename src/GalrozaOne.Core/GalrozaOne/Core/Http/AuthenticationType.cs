namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// HTTP authentication types
    /// </summary>
    public static class AuthenticationType
    {
        /// <summary>
        /// Basic authentication.
        /// </summary>
        public const string Basic = "basic";

        /// <summary>
        /// The GalrozaOne authentication.
        /// </summary>
        public const string GalrozaOneV2 = "galroza-one";

        /// <summary>
        /// The AWS
        /// </summary>
        public const string AWS = "AWS";

        /// <summary>
        /// The JWT
        /// </summary>
        public const string Bearer = "Bearer";
    }
}
