namespace GalrozaOne.DiscUtilsFileSystem;

/// <summary>
/// One disk given to <see cref="DiscUtilsFileSystem"/>: its name (an empty name makes the file system number it), its
/// bytes and their layout.
/// </summary>
public class DiskStream
{
    public DiskStream(string name, Stream stream, DiskType diskType = DiskType.Raw)
    {
        Name = name ?? "";
        Stream = stream;
        DiskType = diskType;
    }

    /// <summary>The disk's name, first part of the entry paths below it.</summary>
    public string Name { get; }

    /// <summary>The disk's bytes (a seekable stream).</summary>
    public Stream Stream { get; }

    /// <summary>The layout of <see cref="Stream"/>.</summary>
    public DiskType DiskType { get; }
}
