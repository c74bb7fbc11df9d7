namespace GalrozaOne.Tar;

/// <summary>
/// The permission bits written in a tar header.
/// </summary>
public enum TarFileMode
{
    /// <summary>rw-r--r--</summary>
    File = 0x1A4,
    /// <summary>rwxr-xr-x</summary>
    Directory = 0x1ED,
}
