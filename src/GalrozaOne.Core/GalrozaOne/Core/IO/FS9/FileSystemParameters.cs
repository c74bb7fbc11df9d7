namespace GalrozaOne.Core.IO.FS9
{
    /// <summary>
    /// Global filesystem parameters
    /// </summary>
    public class FileSystemParameters
    {
        /// <summary>
        /// Gets or sets the cache.
        /// </summary>
        /// <value>
        /// The cache.
        /// </value>
        public FileSystemParametersCache? Cache { get; init; }
        /// <summary>
        /// Gets or sets the cache preload depth.
        /// </summary>
        /// <value>
        /// The cache preload depth.
        /// </value>
        public int CachePreloadDepth { get; init; } = 2;
        /// <summary>
        /// The default
        /// </summary>
        public static readonly FileSystemParameters Default = new();
    }
}
