namespace GalrozaOne.DiscUtilsFileSystem;

/// <summary>
/// How the bytes of a <see cref="DiskStream"/> are laid out.
/// </summary>
public enum DiskType
{
    /// <summary>The stream is the disk itself (raw disk or optical image such as an ISO).</summary>
    Raw,

    /// <summary>The stream is a VHDX image file, read through its virtual layout.</summary>
    Vhdx,
}
