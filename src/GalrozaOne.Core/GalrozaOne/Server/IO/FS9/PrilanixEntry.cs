using GalrozaOne.IO.FS9;

namespace GalrozaOne.Server.IO.FS9;

/// <summary>
/// An entry of the Prilanix file system, as the server describes it (directory listing or response headers).
/// </summary>
public class PrilanixEntry : EntryPath
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PrilanixEntry"/> class.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version (last write time, UTC).</param>
    /// <param name="isDirectory">Whether the entry is a directory.</param>
    /// <param name="size">The size.</param>
    /// <param name="internalName">The internal name, when the server gives one.</param>
    /// <param name="preloadedData">The content, when already read.</param>
    public PrilanixEntry(EntryPath path, DateTime version, bool isDirectory, EntrySize size, string? internalName = null, byte[]? preloadedData = null)
        : base(path)
    {
        Version = version;
        IsDirectory = isDirectory;
        Size = size;
        InternalName = internalName;
        PreloadedData = preloadedData;
    }

    /// <summary>
    /// Gets the version (last write time, UTC).
    /// </summary>
    public DateTime Version { get; }

    /// <summary>
    /// Gets a value indicating whether this entry is a directory.
    /// </summary>
    public bool IsDirectory { get; }

    /// <summary>
    /// Gets the size.
    /// </summary>
    public EntrySize Size { get; }

    /// <summary>
    /// Gets the internal name.
    /// </summary>
    public string? InternalName { get; }

    /// <summary>
    /// Gets the content, when it was read with the entry.
    /// </summary>
    public byte[]? PreloadedData { get; }

    /// <summary>
    /// Gets the version information.
    /// </summary>
    public EntryVersionInformation Information
        => new(Version, Size, null, Version, IsDirectory ? EntryVersionType.Directory : EntryVersionType.File, internalName: InternalName);
}
