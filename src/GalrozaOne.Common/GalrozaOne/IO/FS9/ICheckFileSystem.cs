namespace GalrozaOne.IO.FS9;

/// <summary>
/// File system that can be checked for errors
/// </summary>
public interface ICheckFileSystem
{
    /// <summary>
    /// Checks this file system.
    /// </summary>
    /// <param name="options">The options.</param>
    /// <returns>A report</returns>
    FileSystemCheckReport Check(FileSystemCheckOptions options);
}
