/*
 * Gathers written bytes in a fixed array and passes them to a flush delegate whenever the array
 * fills or Flush is called; the same array is reused after each flush.
 */
namespace GalrozaOne;

using Utility;

public delegate void WriteBufferFlusher(byte[] buffer, int size);

public class WriteBuffer
{
    private readonly WriteBufferFlusher _flush;
    private readonly byte[] _buffer;
    private int _size;

    public WriteBuffer(int size, WriteBufferFlusher flush)
    {
        _flush = flush;
        _buffer = new byte[size];
    }

    public int Size => _size;

    public void Write(byte[] buffer, int offset, int count)
    {
        // Example: size 4 holding 1 byte, write 6: copies 3, flushes 4, then copies the last 3 and
        // holds them.
        while (count > 0)
        {
            var usable = _buffer.Length - _size;
            var toWrite = Math.Min(count, usable);
            BytesUtility.Copy(buffer, offset, _buffer, _size, toWrite);
            _size += toWrite;
            offset += toWrite;
            count -= toWrite;
            if (_size == _buffer.Length)
            {
                Flush();
            }
        }
    }

    public void Flush()
    {
        // An empty buffer skips the delegate, so the delegate never sees size zero.
        if (_size == 0)
        {
            return;
        }

        // The delegate gets the internal array itself, so it must finish with the bytes before
        // returning, as later writes overwrite them.
        _flush(_buffer, _size);
        _size = 0;
    }
}
