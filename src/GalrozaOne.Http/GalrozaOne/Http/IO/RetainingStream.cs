using System.IO;

namespace GalrozaOne.Http.IO;

/// <summary>
/// Passes reads and writes to an inner stream, and leaves it open when disposed (it is only flushed).
/// </summary>
public class RetainingStream : Stream
{
    private readonly Stream _innerStream;
    private bool _disposed;

    public RetainingStream(Stream innerStream) => _innerStream = innerStream;

    public Stream InnerStream => _innerStream;

    public override bool CanRead => !_disposed && _innerStream.CanRead;
    public override bool CanSeek => !_disposed && _innerStream.CanSeek;
    public override bool CanWrite => !_disposed && _innerStream.CanWrite;
    public override bool CanTimeout => _innerStream.CanTimeout;
    public override long Length => _innerStream.Length;

    public override long Position
    {
        get => _innerStream.Position;
        set => _innerStream.Position = value;
    }

    public override int ReadTimeout
    {
        get => _innerStream.ReadTimeout;
        set => _innerStream.ReadTimeout = value;
    }

    public override int WriteTimeout
    {
        get => _innerStream.WriteTimeout;
        set => _innerStream.WriteTimeout = value;
    }

    public override void Flush() => _innerStream.Flush();
    public override int Read(byte[] buffer, int offset, int count) => _disposed ? 0 : _innerStream.Read(buffer, offset, count);
    public override int ReadByte() => _disposed ? -1 : _innerStream.ReadByte();
    public override void Write(byte[] buffer, int offset, int count) => _innerStream.Write(buffer, offset, count);
    public override long Seek(long offset, SeekOrigin origin) => _innerStream.Seek(offset, origin);
    public override void SetLength(long value) => _innerStream.SetLength(value);

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_disposed)
        {
            _disposed = true;
            try { if (_innerStream.CanWrite) _innerStream.Flush(); }
            catch (ObjectDisposedException) { }
            catch (IOException) { }
        }
        base.Dispose(disposing);
    }
}
