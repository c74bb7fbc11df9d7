namespace GalrozaOne.IO.FS9;

/// <summary>
/// Change block system
/// </summary>
public interface IChangeBlockFileSystem9
{
    /// <summary>
    /// Gets the reference last write time and checksum.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <returns>
    /// Last
    /// </returns>
    (DateTime? LastWriteTime, string? Checksum) GetReferenceVersion(EntryPath sourcePath);

    /// <summary>
    /// Takes only a timestamp; no checksum is passed, unlike what GetReferenceVersion returns.
    /// </summary>
    void SetReferenceVersion(EntryPath path, DateTime version);
}
