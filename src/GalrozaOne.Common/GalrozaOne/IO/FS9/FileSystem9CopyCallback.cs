namespace GalrozaOne.IO.FS9;

/// <summary>
/// Called when copy is monitored
/// </summary>
public delegate bool FileSystem9CopyCallback(FileSystem9CopyStatus copyStatus);

/// <summary>
/// Operation that is to be monitored
/// </summary>
public enum FileSystem9CopyOperation
{
    /// <summary>
    /// Simple copy
    /// </summary>
    Copy,
    /// <summary>
    /// Could not copy a fork for a reason
    /// </summary>
    FailedCreateFork,
    /// <summary>
    /// A fork (alternative data) was copied
    /// </summary>
    Fork,
}
