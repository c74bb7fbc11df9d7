namespace GalrozaOne.IO.FS9;

/// <summary>
/// FileSystem that actually has a cache
/// </summary>
public interface ICacheFileSystem9
{
    /// <summary>
    /// Refreshes the cache for specified directory
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    void RefreshCache(AnyPath directoryPath);

    /// <summary>
    /// Sets the cache context: a way to identify a single entity using this cache.
    /// </summary>
    /// <param name="contextID">The context identifier.</param>
    /// <remarks>This is useful when one or more filesystem use the same cache</remarks>
    void SetCacheContext(string contextID);
}
