namespace GalrozaOne.Core.IO.FS9
{
    /// <summary>
    /// Selects how file system parameters are cached: not at all, in memory only, or persisted
    /// across runs.
    /// </summary>
    public enum FileSystemParametersCache
    {
        /// <summary>
        /// No cache
        /// </summary>
        None = 0,
        /// <summary>
        /// Volatile parameters cache
        /// </summary>
        Volatile = 1,
        /// <summary>
        /// The persistent parameters cache
        /// </summary>
        Persistent = 2,
    }
}
