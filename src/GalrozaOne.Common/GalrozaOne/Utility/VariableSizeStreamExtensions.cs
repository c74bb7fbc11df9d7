namespace GalrozaOne.Utility;

/// <summary>
/// Stream extensions to read and write variable-size integers (7 bits a byte, high bit set when more bytes follow)
/// and length-prefixed byte blocks, to read fully and to copy.
/// </summary>
public static class VariableSizeStreamExtensions
{
    /// <summary>
    /// Writes a variable-size integer.
    /// </summary>
    public static void WriteVariableSize(this Stream stream, ulong value)
    {
        Span<byte> buffer = stackalloc byte[10];
        var length = 0;
        do
        {
            var b = (byte)(value & 0x7F);
            value >>= 7;
            if (value != 0)
                b |= 0x80;
            buffer[length++] = b;
        } while (value != 0);
        stream.Write(buffer[..length]);
    }

    /// <summary>
    /// Reads a variable-size integer.
    /// </summary>
    /// <returns>The value, or null at the end of the stream</returns>
    /// <exception cref="EndOfStreamException">The stream ends within the value</exception>
    public static ulong? ReadVariableSizeLong(this Stream stream)
    {
        ulong value = 0;
        for (var shift = 0; shift < 64; shift += 7)
        {
            var b = stream.ReadByte();
            if (b < 0)
            {
                if (shift == 0)
                    return null;
                throw new EndOfStreamException();
            }
            value |= (ulong)(b & 0x7F) << shift;
            if ((b & 0x80) == 0)
                return value;
        }
        throw new InvalidDataException("Variable-size integer too long");
    }

    /// <summary>
    /// Writes a block of bytes, prefixed with its length.
    /// </summary>
    public static void WriteVariableBytes(this Stream stream, ReadOnlySpan<byte> bytes)
    {
        stream.WriteVariableSize((ulong)bytes.Length);
        stream.Write(bytes);
    }

    /// <summary>
    /// Reads a block of bytes written by <see cref="WriteVariableBytes"/>.
    /// </summary>
    /// <exception cref="EndOfStreamException">The stream ends within the block</exception>
    public static byte[] ReadVariableBytes(this Stream stream)
    {
        var length = stream.ReadVariableSizeLong() ?? throw new EndOfStreamException();
        var bytes = new byte[checked((int)length)];
        if (stream.ReadAll(bytes, 0, bytes.Length) != bytes.Length)
            throw new EndOfStreamException();
        return bytes;
    }

    /// <summary>
    /// Reads until <paramref name="count"/> bytes are read or the stream ends.
    /// </summary>
    /// <returns>The number of bytes read (less than <paramref name="count"/> only at the end of the stream)</returns>
    public static int ReadAll(this Stream stream, byte[] buffer, int offset, int count)
    {
        var total = 0;
        while (total < count)
        {
            var read = stream.Read(buffer, offset + total, count - total);
            if (read == 0)
                break;
            total += read;
        }
        return total;
    }

    /// <summary>
    /// Copies the rest of the stream to the target stream.
    /// </summary>
    /// <returns>The number of bytes copied</returns>
    public static long Copy(this Stream stream, Stream target)
    {
        var buffer = new byte[81920];
        long total = 0;
        int read;
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            target.Write(buffer, 0, read);
            total += read;
        }
        return total;
    }

    /// <summary>
    /// Copies up to <paramref name="length"/> bytes (the rest of the stream when null) to the target stream,
    /// reporting each step to the callback; a callback returning false stops the copy.
    /// </summary>
    /// <returns>The number of bytes copied, or null when the callback stopped the copy</returns>
    public static long? Copy(this Stream stream, Stream target, long? length, StreamCopyCallback? copyCallback)
    {
        var buffer = new byte[81920];
        long total = 0;
        while (length == null || total < length.Value)
        {
            var toRead = length == null ? buffer.Length : (int)Math.Min(buffer.Length, length.Value - total);
            var read = stream.Read(buffer, 0, toRead);
            if (read == 0)
                break;
            target.Write(buffer, 0, read);
            total += read;
            if (copyCallback != null && !copyCallback(read, total))
                return null;
        }
        return total;
    }

    /// <summary>
    /// Reads exactly <paramref name="count"/> bytes.
    /// </summary>
    /// <exception cref="EndOfStreamException">The stream ends before</exception>
    public static byte[] ReadAllBytes(this Stream stream, int count)
    {
        var bytes = new byte[count];
        if (stream.ReadAll(bytes, 0, count) != count)
            throw new EndOfStreamException();
        return bytes;
    }

    /// <summary>
    /// Moves the stream to its beginning.
    /// </summary>
    /// <returns>The same stream</returns>
    public static TStream SeekToBegin<TStream>(this TStream stream) where TStream : Stream
    {
        stream.Seek(0, SeekOrigin.Begin);
        return stream;
    }

    /// <summary>
    /// Reads the rest of the stream into an array, then disposes the stream.
    /// </summary>
    public static byte[] DisposeToBytes(this Stream stream)
    {
        using (stream)
        {
            using var memoryStream = new MemoryStream();
            stream.Copy(memoryStream);
            return memoryStream.ToArray();
        }
    }
}
