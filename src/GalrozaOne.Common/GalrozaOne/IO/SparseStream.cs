namespace GalrozaOne.IO;

/// <summary>
/// A stream made of ranges, each served by its own inner stream: the derived class gives the stream that
/// covers a position (<see cref="GetStream"/>), releases it when another range is reached
/// (<see cref="ReleaseStream"/>) and tells the total length (<see cref="GetLength"/>).
/// The inner stream's position is relative to the start of its range.
/// </summary>
public abstract class SparseStream : Stream
{
    private Stream? current;
    private long currentStart;
    private long currentEnd;
    private long position;

    /// <summary>
    /// Gets the inner stream covering <paramref name="position"/>, placed at that position.
    /// </summary>
    /// <param name="position">The position in this stream.</param>
    /// <param name="start">The first position the inner stream covers.</param>
    /// <param name="end">The position after the last one it covers.</param>
    /// <returns>The inner stream, or null when no range holds the position</returns>
    protected abstract Stream GetStream(long position, out long start, out long end);

    /// <summary>
    /// Releases an inner stream that is no more used; disposes it by default.
    /// </summary>
    protected virtual void ReleaseStream(Stream stream) => stream.Dispose();

    /// <summary>
    /// The length of this stream, or null when unknown.
    /// </summary>
    protected abstract long? GetLength();

    public override bool CanRead => true;

    public override bool CanSeek => true;

    public override bool CanWrite => true;

    public override long Length => GetLength() ?? throw new NotSupportedException("Length is unknown");

    public override long Position
    {
        get => position;
        set => Seek(value, SeekOrigin.Begin);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        var target = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => position + offset,
            SeekOrigin.End => Length + offset,
            _ => throw new ArgumentOutOfRangeException(nameof(origin)),
        };
        if (target < 0)
            throw new IOException("Seek before the beginning of the stream");
        position = target;
        if (current != null)
        {
            // within the current range, a seekable inner stream follows; otherwise it is released
            if (position >= currentStart && position < currentEnd && current.CanSeek)
                current.Position = position - currentStart;
            else
                Release();
        }
        return position;
    }

    private Stream? GetCurrent()
    {
        if (current != null && position >= currentStart && position < currentEnd)
            return current;
        Release();
        var stream = GetStream(position, out var start, out var end);
        if (stream == null)
            return null;
        if (stream.CanSeek && stream.Position != position - start)
            stream.Position = position - start;
        current = stream;
        currentStart = start;
        currentEnd = end;
        return current;
    }

    private void Release()
    {
        if (current == null)
            return;
        var stream = current;
        current = null;
        ReleaseStream(stream);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        var total = 0;
        while (count > 0)
        {
            if (GetLength() is { } length && position >= length)
                break;
            var stream = GetCurrent();
            if (stream == null)
                break;
            var read = stream.Read(buffer, offset, (int)Math.Min(count, currentEnd - position));
            if (read <= 0)
            {
                // the range holds less than announced: nothing more there
                Release();
                break;
            }
            position += read;
            offset += read;
            count -= read;
            total += read;
        }
        return total;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            var stream = GetCurrent() ?? throw new IOException($"No stream for position {position}");
            var length = (int)Math.Min(count, currentEnd - position);
            stream.Write(buffer, offset, length);
            position += length;
            offset += length;
            count -= length;
        }
    }

    public override void Flush() => current?.Flush();

    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            Release();
        base.Dispose(disposing);
    }
}
