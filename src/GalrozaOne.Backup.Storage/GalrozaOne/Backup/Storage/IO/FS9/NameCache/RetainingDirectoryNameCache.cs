/*
 * Forwards lookups and updates to another directory name cache while ignoring Dispose, so the
 * wrapped cache stays usable.
 */
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;

namespace GalrozaOne.Backup.Storage.IO.FS9.NameCache;

public class RetainingDirectoryNameCache : IDirectoryNameCache
{
    private readonly IDirectoryNameCache _directoryNameCache;

    internal RetainingDirectoryNameCache(IDirectoryNameCache directoryNameCache)
    {
        _directoryNameCache = directoryNameCache;
    }

    /// <summary>
    /// Does nothing, so disposing this wrapper never disposes the inner cache; whoever created the
    /// inner cache still owns it.
    /// </summary>
    void IDisposable.Dispose() { }

    string? IDirectoryNameCache.TryGetFullName(string shortName)
    {
        return _directoryNameCache.TryGetFullName(shortName);
    }

    void IDirectoryNameCache.SetFullName(string shortName, string fullName)
    {
        _directoryNameCache.SetFullName(shortName, fullName);
    }
}
