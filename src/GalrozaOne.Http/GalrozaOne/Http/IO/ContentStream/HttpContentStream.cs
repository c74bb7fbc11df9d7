using System.IO;

namespace GalrozaOne.Http.IO.ContentStream;

/// <summary>
/// Body of an HTTP message. A created body is a buffer that is written first and read afterwards;
/// a received body reads (decoded) from the connection, and keeps its transfer stream (the bytes as they were
/// received, still content-encoded) so that it can be forwarded as is.
/// </summary>
public class HttpContentStream : Stream
{
    private Stream _innerStream;
    private HttpContentStream? _transferStream;
    private bool _disposed;

    protected HttpContentStream(Stream innerStream, HttpContentStream? transferStream = null)
    {
        _innerStream = innerStream;
        _transferStream = transferStream;
    }

    /// <summary>
    /// A new, empty body to write to.
    /// </summary>
    public static HttpContentStream Create() => new(new BufferStream(3 << 20));

    /// <summary>
    /// A body read from the given stream.
    /// </summary>
    public static HttpContentStream FromStream(Stream stream) => stream as HttpContentStream ?? new HttpContentStream(stream);

    /// <summary>
    /// A transfer stream (received bytes once the transfer encoding is removed).
    /// </summary>
    public static HttpContentStream FromTransfer(Stream transferStream) => new(transferStream);

    /// <summary>
    /// A decoded body, with the transfer stream it is read from.
    /// </summary>
    public static HttpContentStream FromContent(Stream contentStream, HttpContentStream transferStream) => new(contentStream, transferStream);

    /// <summary>
    /// The received form of this body, while nothing has been read from the decoded form; null otherwise.
    /// </summary>
    public HttpContentStream? TransferStream => _transferStream;

    /// <summary>
    /// The MIME type announced for this body, if any.
    /// </summary>
    public string? MimeType { get; private set; }

    public void LogContentType(string? contentType) => MimeType = string.IsNullOrEmpty(contentType) ? null : contentType;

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

    public override int Read(byte[] buffer, int offset, int count)
    {
        // once the decoded body is read, the transfer form no longer holds the whole body
        _transferStream = null;
        return _innerStream.Read(buffer, offset, count);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        _transferStream = null;
        _innerStream.Write(buffer, offset, count);
    }

    public override void Flush() => _innerStream.Flush();
    public override long Seek(long offset, SeekOrigin origin) => _innerStream.Seek(offset, origin);
    public override void SetLength(long value) => _innerStream.SetLength(value);

    /// <summary>
    /// Flushes what was written, so that it can be read.
    /// </summary>
    public void FinalFlush()
    {
        if (!_disposed && _innerStream.CanWrite)
            _innerStream.Flush();
    }

    /// <summary>
    /// Reads and drops what is left of a received body, so that the connection is placed after it.
    /// </summary>
    public void FlushInput()
    {
        if (_disposed || _innerStream is BufferStream || _innerStream is MemoryStream || !CanRead)
            return;
        var source = _transferStream ?? (Stream)_innerStream;
        source.CopyTo(Null);
    }

    public void CopyTo(Stream destination, Action<long>? progress)
    {
        var buffer = new byte[1 << 16];
        long total = 0;
        int read;
        while ((read = Read(buffer, 0, buffer.Length)) > 0)
        {
            destination.Write(buffer, 0, read);
            total += read;
            progress?.Invoke(total);
        }
        destination.Flush();
    }

    /// <summary>
    /// Copies the rest of the body to the given stream.
    /// </summary>
    public void Copy(Stream destination) => CopyTo(destination, null);

    /// <summary>
    /// A stream on this body that leaves it open when disposed (to write through a writer).
    /// </summary>
    public Stream Retain() => new RetainingStream(this);

    /// <summary>
    /// Reads the whole remaining body into memory, so that it no longer depends on the connection.
    /// </summary>
    public HttpContentStream Buffer()
    {
        if (_innerStream is BufferStream)
            return this;
        var buffer = new BufferStream(3 << 20);
        _innerStream.CopyTo(buffer);
        _innerStream.Dispose();
        _innerStream = buffer;
        _transferStream = null;
        return this;
    }

    /// <summary>
    /// Reads the whole received (transfer) form into memory, so that it can be forwarded after the connection is gone.
    /// Without a transfer form, buffers the body.
    /// </summary>
    public HttpContentStream BufferTransfer()
    {
        if (_transferStream == null)
            return Buffer();
        _transferStream.Buffer();
        return this;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_disposed)
        {
            _disposed = true;
            _innerStream.Dispose();
            _transferStream?.Dispose();
        }
        base.Dispose(disposing);
    }
}
