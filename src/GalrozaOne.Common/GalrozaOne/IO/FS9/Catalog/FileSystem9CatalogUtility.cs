using System.Collections.Generic;
using GalrozaOne.Cache;
using GalrozaOne.Reflection;

namespace GalrozaOne.IO.FS9.Catalog;

/// <summary>
/// Catalogs of the file systems that list their entries from an index (such as a tar archive).
/// </summary>
public static class FileSystem9CatalogUtility
{
    /// <summary>
    /// A directory for the catalog of <paramref name="fileSystem"/> that no other instance uses: a new
    /// folder in the local temporary directory.
    /// </summary>
    public static EntryPath GetProbablyUniquePath(IFileSystem9 fileSystem)
    {
        var tempDirectory = UnifiedFileSystem9.Local.AsService<ISpecialDirectoriesFileSystem9>()?.GetTempDirectory()
                            ?? EntryPath.FromUriOrCurrentPlatform(Path.GetTempPath());
        return tempDirectory / $"{fileSystem.GetType().Name}.{Guid.NewGuid():N}";
    }

    /// <summary>
    /// Creates the catalog of <paramref name="fileSystem"/>: held in memory, without expiration, for the
    /// life of the file system.
    /// </summary>
    public static IEntryCatalog<TEntry> CreateCatalog<TEntry>(IFileSystem9 fileSystem)
        where TEntry : class, IEntryCatalogEntry
        => new MemoryEntryCatalog<TEntry>(new MemoryCache<EntryPath, Dictionary<string, TEntry>>(null, false));
}
