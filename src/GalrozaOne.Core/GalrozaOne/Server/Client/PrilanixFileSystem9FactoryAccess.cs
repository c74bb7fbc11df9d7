namespace GalrozaOne.Server.Client;

/// <summary>
/// Flags to open the file system
/// </summary>
[Flags]
public enum PrilanixFileSystem9FactoryAccess
{
    /// <summary>
    /// Opens client-side without writing the primary data
    /// </summary>
    None,
    /// <summary>
    /// Opens in read mode (only affects reference data)
    /// </summary>
    Read = None,
    /// <summary>
    /// Opens in write mode (affects both primary and reference data, must be commited)
    /// </summary>
    Write = 1 << 0,
    /// <summary>
    /// ReadWrite equals Write and Read equals None, so Read | PurgeOldVersions is 2 and the Read
    /// and None names cannot be told apart at runtime.
    /// </summary>
    ReadWrite = Write,
    /// <summary>
    /// Purge old versions asynchronously
    /// </summary>
    PurgeOldVersions = 1 << 1
}
