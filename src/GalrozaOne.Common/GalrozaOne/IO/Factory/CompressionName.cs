namespace GalrozaOne.IO.Factory;

/// <summary>
/// Supported compressions
/// </summary>
public static class CompressionName
{
    /// <summary>
    /// Compression name: QuickLZ
    /// </summary>
    public const string QuickLZ = "QuickLZ";

    /// <summary>
    /// Compression name: GZip
    /// </summary>
    public const string GZip = "GZip";

    /// <summary>
    /// Compression name: None (flat)
    /// </summary>
    public const string None = "Flat";

    /// <summary>
    /// Compression name: Brotli (by Google, the new GZip)
    /// </summary>
    public const string Brotli = "Br";

    /// <summary>
    /// Compression name: Zstd (by Facebook)
    /// </summary>
    public const string Zstd = "Zstd";

    /// <summary>
    /// Compression name: Snappier
    /// </summary>
    public const string Snappier = "Snappier";

    /// <summary>
    /// Compression name: Lz4 (this is its real name)
    /// </summary>
    public const string Lz4 = "Lz4";
}
