namespace GalrozaOne.IO.FS9;

/// <summary>
/// File system with special directories
/// </summary>
public interface ISpecialDirectoriesFileSystem9
{
    /// <summary>
    /// Gets the editor relatives path.
    /// </summary>
    /// <value>
    /// The editor relative path.
    /// </value>
    EntryPath EditorRelativePath { get; }

    /// <summary>
    /// Gets the product relative path.
    /// </summary>
    /// <value>
    /// The product relative path.
    /// </value>
    EntryPath ProductRelativePath { get; }

    /// <summary>
    /// Gets the tool relative path.
    /// </summary>
    /// <value>
    /// The tool relative path.
    /// </value>
    EntryPath ToolRelativePath { get; }

    /// <summary>
    /// Gets the log directory.
    /// </summary>
    /// <returns></returns>
    EntryPath GetLogDirectory(EntryPath toolRelativePath = null);

    /// <summary>
    /// Gets the directory for temporary files.
    /// </summary>
    /// <returns></returns>
    EntryPath GetTempDirectory(EntryPath toolRelativePath = null);
    /// <summary>
    /// Gets the directory for fast temporary files.
    /// </summary>
    /// <returns></returns>
    EntryPath GetFastTempDirectory(EntryPath toolRelativePath = null);
    /// <summary>
    /// Gets the directory for spool files
    /// </summary>
    /// <returns></returns>
    EntryPath GetSpoolDirectory(EntryPath toolRelativePath = null);
    /// <summary>
    /// Gets the directory for cache.
    /// </summary>
    /// <returns></returns>
    EntryPath GetCacheDirectory(EntryPath toolRelativePath = null);
    /// <summary>
    /// Gets the locks directory.
    /// </summary>
    /// <returns></returns>
    EntryPath GetLockDirectory(EntryPath toolRelativePath = null);
    /// <summary>
    /// Gets the run directory.
    /// </summary>
    /// <returns></returns>
    EntryPath GetRunDirectory(EntryPath toolRelativePath = null);
    /// <summary>
    /// Gets the configuration directory.
    /// </summary>
    /// <returns></returns>
    EntryPath GetConfigurationDirectory(EntryPath toolRelativePath = null);
    /// <summary>
    /// Gets the local storage directory.
    /// </summary>
    /// <returns></returns>
    EntryPath GetLocalStorageDirectory(EntryPath toolRelativePath = null);

    /// <summary>
    /// Gets the legacy common application directory.
    /// Beware: this directory allows writing!
    /// </summary>
    /// <returns></returns>
    EntryPath GetLegacyCommonApplicationDirectory(string productName = "GalrozaOne");

    /// <summary>
    /// Gets the directory that contains extensions.
    /// </summary>
    /// <returns></returns>
    EntryPath GetExtensionsDirectory(EntryPath toolRelativePath = null);
}
