namespace GalrozaOne.IO.FS9;

/// <summary>
/// How to copy an entry
/// </summary>
[Flags]
public enum EntryCopyOptions
{
    /// <summary>
    /// A normal copy
    /// </summary>
    None = 0,
    /// <summary>
    /// With possible folders
    /// </summary>
    Recurse = 0x01,
    /// <summary>
    /// Do not copy security, ie. allow read or write access
    /// </summary>
    IgnoreSecurity = 0x02,
    /// <summary>
    /// Only lastly modified fork
    /// </summary>
    MainDataForkOnly = 0x04,
    /// <summary>
    /// Truncate target file
    /// </summary>
    Truncate = 0x08,
    /// <summary>
    /// Target stream can be read/written while being written
    /// </summary>
    ShareWrite = 0x10,
    /// <summary>
    /// Allow handle reparse point, in case of folder is a symlink to a directory
    /// </summary>
    HandleReparsePoint = 0x020,
    /// <summary>
    /// Replace copy by link
    /// </summary>
    HardLink = 0x40,
    /// <summary>
    /// Makes sure the entry is not tracked
    /// </summary>
    DoNotTrack = 0x100,
    /// <summary>
    /// Does not fail on non-main fork, continue
    /// </summary>
    NoFailOnFailedNonMainFork = 0x200,
    /// <summary>
    /// This is NOT inner
    /// </summary>
    Outer = 0x400,
    /// <summary>
    /// Assuming change tracking supported, reuses result
    /// </summary>
    /// <remarks>Only in batch compare, if applicable</remarks>
    Overwrite = 0x1000,
    NoOverwrite = 0x2000,
    ContinueOnException = 0x4000,
    UseChangeTracking = 0x10000,
    /// <summary>
    /// Creates the missing parent directories of the target
    /// </summary>
    CreateMissingDirectories = 0x20000,
    /// <summary>
    /// Creates a new version of the target instead of replacing it
    /// </summary>
    CreateVersions = 0x40000,
}
