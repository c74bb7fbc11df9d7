namespace GalrozaOne.Collections;

/// <summary>
/// Compression types
/// </summary>
public enum PersistentFileQueuePackType
{
    /// <summary>
    /// None stores entries without compression; it is 0, the default.
    /// </summary>
    None,
    GZip,
    Brotli,
    LZ4,
}
