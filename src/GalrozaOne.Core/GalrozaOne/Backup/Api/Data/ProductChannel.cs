namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Product channel
    /// </summary>
    public enum ProductChannel {
        /// <summary>
        /// The stable version
        /// </summary>
        Stable = 0,

        /// <summary>
        /// The testing version (next stable)
        /// </summary>
        Testing = 1,

        /// <summary>
        /// The unstable version
        /// </summary>
        Unstable = 2,

        /// <summary>
        /// V9 version
        /// </summary>
        V9 = 3,
    }
}
