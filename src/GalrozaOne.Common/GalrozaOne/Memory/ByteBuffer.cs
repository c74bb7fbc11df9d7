// ReSharper disable once CheckNamespace

namespace GalrozaOne.Memory;

public class ByteBuffer
{
    private byte[]? buffer;

    /// <summary>
    /// The cached array is reused unless too short, so it may exceed length.
    /// </summary>
    public byte[] Get(int length)
    {
        if (buffer is null || buffer.Length < length)
            buffer = new byte[length];
        return buffer;
    }
}
