using System.IO;

namespace GalrozaOne.Utility;

/// <summary>
/// Reads and writes integers on a fixed number of bytes, most significant byte first.
/// </summary>
public static class FixedSizeStreamExtensions
{
    /// <summary>
    /// Writes the value on <paramref name="size"/> bytes (its low bytes), most significant first.
    /// </summary>
    public static void WriteFixedSize(this Stream stream, long value, int size)
    {
        var bytes = new byte[size];
        for (var index = size - 1; index >= 0; index--)
        {
            bytes[index] = (byte)value;
            value >>= 8;
        }
        stream.Write(bytes, 0, size);
    }

    /// <summary>
    /// Reads a value written on <paramref name="size"/> bytes, most significant first; null at the end of the stream.
    /// </summary>
    /// <exception cref="EndOfStreamException">The stream ends inside the value</exception>
    public static long? ReadFixedSizeLong(this Stream stream, int size)
    {
        long value = 0;
        for (var index = 0; index < size; index++)
        {
            var b = stream.ReadByte();
            if (b < 0)
            {
                if (index == 0)
                    return null;
                throw new EndOfStreamException();
            }
            value = (value << 8) | (byte)b;
        }
        return value;
    }
}
