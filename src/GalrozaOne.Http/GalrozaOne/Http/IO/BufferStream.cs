using System.IO;

namespace GalrozaOne.Http.IO;

/// <summary>
/// First-in first-out buffer: writes go to the end, reads come from the start. Held in memory up to a given size,
/// then in a temporary file that is deleted when the stream is closed.
/// </summary>
public class BufferStream : Stream
{
    private readonly int _memoryLimit;
    private Stream _store = new MemoryStream();
    private long _readPosition;
    private long _length;

    public BufferStream(int memoryLimit = 1 << 20) => _memoryLimit = memoryLimit;

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => true;
    public override long Length => _length;

    public override long Position
    {
        get => _readPosition;
        set => _readPosition = Math.Clamp(value, 0, _length);
    }

    public override void Flush() => _store.Flush();

    public override int Read(byte[] buffer, int offset, int count)
    {
        var available = (int)Math.Min(count, _length - _readPosition);
        if (available <= 0)
            return 0;
        _store.Position = _readPosition;
        var read = _store.Read(buffer, offset, available);
        _readPosition += read;
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (_store is MemoryStream && _length + count > _memoryLimit)
        {
            var file = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 1 << 16, FileOptions.DeleteOnClose);
            _store.Position = 0;
            _store.CopyTo(file);
            _store.Dispose();
            _store = file;
        }
        _store.Position = _length;
        _store.Write(buffer, offset, count);
        _length += count;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        Position = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => _readPosition + offset,
            _ => _length + offset,
        };
        return Position;
    }

    public override void SetLength(long value)
    {
        _store.SetLength(value);
        _length = value;
        _readPosition = Math.Min(_readPosition, value);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _store.Dispose();
        base.Dispose(disposing);
    }
}
