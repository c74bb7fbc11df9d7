namespace GalrozaOne.IO;

/// <summary>
/// A read-only stream on a part of a byte array, which it shares (no copy).
/// </summary>
public class SharedMemoryReaderStream : MemoryStream
{
    public SharedMemoryReaderStream(byte[] bytes, int offset, int length)
        : base(bytes, offset, length, false)
    {
        Bytes = bytes;
        Offset = offset;
    }

    /// <summary>The shared array</summary>
    public byte[] Bytes { get; }

    /// <summary>Where this stream starts in <see cref="Bytes"/></summary>
    public int Offset { get; }
}
