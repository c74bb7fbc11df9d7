namespace GalrozaOne.IO.FS9.Cache;

/// <summary>
/// File stream data,
/// </summary>
public class LightCacheFileSystemStreamData
{
    /// <summary>
    /// Gets or sets the path.
    /// </summary>
    public required EntryPath Path { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    public required DateTime Version { get; set; }

    /// <summary>
    /// Gets or sets the type of the MIME.
    /// </summary>
    public string? MimeType { get; set; }

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    public required byte[] Data { get; set; }
}
