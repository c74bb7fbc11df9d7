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
    /// <summary>
    /// Truncate target file
    /// </summary>
    Truncate = 1 << 3,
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
