namespace GalrozaOne.Tar;

/// <summary>
/// One entry header of a tar archive.
/// </summary>
public class TarHeader
{
    /// <summary>Path inside the archive</summary>
    public string FileName { get; set; } = "";

    public TarFileType FileType { get; set; } = TarFileType.RegularFile;

    public TarFileMode FileMode { get; set; } = TarFileMode.File;

    /// <summary>Content length in bytes (0 for a directory)</summary>
    public long FileLength { get; set; }

    /// <summary>Modification time, in seconds since 1970-01-01 UTC</summary>
    public long TimeStamp { get; set; }
}
