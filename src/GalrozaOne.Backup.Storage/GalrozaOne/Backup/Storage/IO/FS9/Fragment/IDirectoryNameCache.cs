namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// Maps short file names to full names within a single directory.
/// </summary>
public interface IDirectoryNameCache : IDisposable
{
    /// <summary>
    /// Tries to get the full name of a short name file
    /// </summary>
    /// <param name="shortName">Name of the short.</param>
    string? TryGetFullName(string shortName);

    /// <summary>
    /// Sets the full name of a short name file.
    /// </summary>
    /// <param name="shortName">Name of the short.</param>
    /// <param name="fullName">The full name.</param>
    void SetFullName(string shortName, string fullName);
}
