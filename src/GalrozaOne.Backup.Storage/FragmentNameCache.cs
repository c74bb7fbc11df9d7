/*
 * Keeps one flat map from entry name to full name, shared by every directory. Path-based setters
 * and directory-scoped setters both write to it, and lookups read it by bare name. Disposal
 * releases the map only when LightDispose is called with disposing true.
 */
using GalrozaOne.Aspect;
using GalrozaOne;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.Backup.Storage.IO.FS9.NameCache;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;

[LightDispose]
internal sealed class FragmentNameCache : INameCache, IDirectoryNameCache, IAutoDisposable
{
    private readonly ICache<string, string> _map = new MemoryCache<string, string>(100000);

    /// <inheritdoc />
    IDirectoryNameCache INameCache.PrepareDirectory(EntryPath directoryPath)
    {
        // All folders share this one cache, so the directory path is ignored; the directory's
        // dispose leaves the shared cache usable.
        return new RetainingDirectoryNameCache(this);
    }

    /// <inheritdoc />
    void INameCache.SetFullName(EntryPath entryPath, string fullName)
    {
        // Only the last path component is used as the key, so entries with the same name in
        // different folders overwrite each other's full name.
        SetFullName(entryPath.Name, fullName);
    }

    /// <inheritdoc />
    string IDirectoryNameCache.TryGetFullName(string name)
    {
        // The TryGet result is ignored, so on a miss whatever the out value holds is returned as
        // is.
        _map.TryGet(name, out var fullName);
        return fullName;
    }

    /// <inheritdoc />
    void IDirectoryNameCache.SetFullName(string name, string fullName)
    {
        SetFullName(name, fullName);
    }

    private void SetFullName(string name, string fullName)
    {
        _map.Set(name, fullName);
    }

    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);

    /// <inheritdoc />
    public void LightDispose(bool disposing)
    {
        if (disposing)
            _map.Dispose();
    }
}
