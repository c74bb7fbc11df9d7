namespace GalrozaOne.IO.FS9;

/// <summary>
/// How to move an entry
/// </summary>
[Flags]
public enum EntryMoveOptions
{
    /// <summary>
    /// Default move
    /// </summary>
    None = 0,
    Read = 1 << 0,
    Overwrite = 1 << 1,
    Unwrapped = 1 << 2,
    /// <summary>
    /// Truncate target file
    /// </summary>
    Truncate = 1 << 3,
    Fast = 1 << 4,
    KeepOld = 1 << 5,
    NoLocking = 1 << 6,
    RemoveContainer = 1 << 7,
    /// <summary>
    /// Do not stop if the target directory is not empty
    /// </summary>
    MergeDirectories = 1 << 8,
    /// <summary>
    /// Do not stop in case of name collision
    /// </summary>
    IgnoreConflicts = 1 << 9,
    /// <summary>
    /// Makes sure the entry is not tracked
    /// </summary>
    DoNotTrack = 1 << 12,
}
