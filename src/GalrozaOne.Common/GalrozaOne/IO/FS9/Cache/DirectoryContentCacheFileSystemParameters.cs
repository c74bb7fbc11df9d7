using GalrozaOne.IO.FS9.Catalog;

namespace GalrozaOne.IO.FS9.Cache;

/// <summary>
/// Being a record, two parameter sets compare equal when every property matches.
/// </summary>
public record DirectoryContentCacheFileSystemParameters
{
    public DirectoryContentCacheFileSystemParameters()
    {
        // Preload depth defaults to two levels; an object initializer setting PreloadDepth runs
        // after this constructor and overrides it.
        PreloadDepth = 2;
    }

    /// <summary>
    /// Target ID, ie ID of the inner file system.
    /// Change it in order to change storage for whatever reason.
    /// </summary>
    /// <value>
    /// The target ID.
    /// </value>
    public string? TargetID { get; init; }

    /// <summary>
    /// Catalog ID; usually target file system's storage ID
    /// </summary>
    public string? CatalogID { get; init; }

    public IEntryCatalog<DirectoryContentCacheFileSystem9CatalogEntry>? EntryCatalog { get; init; }

    /// <summary>
    /// On new cache instance.
    /// </summary>
    public OnDirectoryContentCacheNew? OnNewCache { get; init; }

    /// <summary>
    /// The <em>inner</em> <see cref="IFileSystem9"/>
    /// </summary>
    public IFileSystem9? InnerFileSystem { get; init; }

    /// <summary>
    /// Optional; left null unless a caller sets it.
    /// </summary>
    public IFileSystem9? RemoteIDFileSystem { get; init; }

    public int PreloadDepth { get; init; }
}
