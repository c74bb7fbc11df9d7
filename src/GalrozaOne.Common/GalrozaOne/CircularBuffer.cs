/*
 * A fixed-capacity byte ring buffer: Write copies in as many bytes as fit and Read copies out as
 * many as are stored, each wrapping past the array end and returning the count actually moved.
 * Both offsets cycle through the array, and one slot stays unused so equal offsets mean empty
 * rather than full.
 */
using GalrozaOne.Utility;

namespace GalrozaOne;

public class CircularBuffer(int size) : IDisposable
{
    private readonly byte[] buffer = new byte[size + 1];
    private int readOffset;
    private int writeOffset;

    public int Capacity => buffer.Length - 1;

    public int Size
    {
        get
        {
            var size = writeOffset - readOffset;
            // Adding the length before the modulo keeps a wrapped difference positive, e.g. length
            // 9, write 2, read 7 gives (2-7+9)%9 = 4.
            return (size + buffer.Length) % buffer.Length;
        }
    }

    public void Dispose()
    {
    }

    public int Write(byte[] buffer, int offset, int count)
    {
        var buf = this.buffer;
        if (buf == null)
            throw new ObjectDisposedException("this");
        // The reserved slot is excluded, so with capacity 8 and 5 stored bytes only 3 more are
        // accepted and the rest of the input is ignored.
        var freeSize = buf.Length - Size - 1;
        if (count > freeSize)
            count = freeSize;
        if (count == 0)
            return count;

        if (writeOffset + count <= buf.Length)
        {
            BytesUtility.Copy(buffer, offset, buf, writeOffset, count);
            writeOffset += count;
        }
        else
        {
            // last bytes
            var tailSize = buf.Length - writeOffset;
            BytesUtility.Copy(buffer, offset, buf, writeOffset, tailSize);
            // wrapped bytes
            var wrapSize = count - tailSize;
            BytesUtility.Copy(buffer, offset + tailSize, buf, 0, wrapSize);
            writeOffset = wrapSize;
        }
        return count;
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        var buf = this.buffer;
        if (buf == null)
            throw new ObjectDisposedException("this");
        var size = Size;
        if (count > size)
            count = size;
        if (count == 0)
            return count;

        if (readOffset + count <= buf.Length)
        {
            BytesUtility.Copy(buf, readOffset, buffer, offset, count);
            readOffset += count;
        }
        else
        {
            // last bytes
            var tailSize = buf.Length - readOffset;
            BytesUtility.Copy(buf, readOffset, buffer, offset, tailSize);
            // wrapped bytes
            var wrapSize = count - tailSize;
            BytesUtility.Copy(buf, 0, buffer, offset + tailSize, wrapSize);
            readOffset = wrapSize;
        }
        return count;
    }

    public int ReadAll(byte[] buffer, int offset, int count)
    {
        var total = 0;
        while (true)
        {
            // Stops once a pass returns zero or fills the remaining request, returning the total
            // copied.
            var read = Read(buffer, offset, count);
            total += read;
            if ((read == 0) || (read == count))
                break;
            offset += read;
            count -= read;
        }
        return total;
    }
}
