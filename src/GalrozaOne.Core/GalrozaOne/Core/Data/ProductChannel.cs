namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Product update communication channel
    /// </summary>
    public enum ProductChannel
    {
        /// <summary>
        /// Stable version
        /// </summary>
        Stable,
        /// <summary>
        /// Version for testing, internals
        /// </summary>
        Testing,
        /// <summary>
        /// Unstable version, stable but without any support
        /// </summary>
        Unstable,
        /// <summary>
        /// Version 9 channel
        /// </summary>
        V9,
    }
}
