/*
 * Immutable snapshot of cached stream content, with its path, version time, MIME type and a UTC
 * creation stamp.
 */
using System;

namespace GalrozaOne.IO.FS9.Cache;

public record LightCacheFileSystemStreamData
{
    public byte[] Data { get; init; }
    public EntryPath Path { get; init; }
    public DateTime Version { get; init; }
    public string MimeType { get; init; }
    public DateTime Creation { get; init; }

    /// <summary>
    /// Used by with-expressions; it keeps the original's Creation rather than taking the current
    /// time, and the copy shares the same Data array.
    /// </summary>
    protected LightCacheFileSystemStreamData(LightCacheFileSystemStreamData original)
    {
        Data = original.Data;
        Path = original.Path;
        Version = original.Version;
        MimeType = original.MimeType;
        Creation = original.Creation;
    }

    public LightCacheFileSystemStreamData()
    {
        Creation = DateTime.UtcNow;
    }
}
