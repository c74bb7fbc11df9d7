using System.IO;
using GalrozaOne.Http.Utility;
using System.Net;
using System.Net.Sockets;

namespace GalrozaOne.Http.IO;

/// <summary>
/// Stream of one HTTP connection (plain or TLS) over its socket. Buffers writes until flushed.
/// </summary>
public class HttpStream : Stream, IHttpStream
{
    private readonly Stream _innerStream;
    private readonly Socket? _socket;
    private readonly byte[] _readBuffer = new byte[1 << 16];
    private int _readPosition;
    private int _readLength;
    private readonly MemoryStream _writeBuffer = new();
    private bool _disposed;

    public HttpStream(Stream innerStream, Socket? socket, HttpProxyType proxyType = HttpProxyType.None, bool useAsync = true,
        NetworkCredential? applicationLayerCredential = null)
    {
        _innerStream = innerStream;
        _socket = socket;
        ProxyType = proxyType;
        UseAsync = useAsync;
        ApplicationLayerCredential = applicationLayerCredential;
    }

    public HttpProxyType ProxyType { get; }

    public bool UseAsync { get; }

    /// <summary>
    /// Credential for the HTTP proxy this stream goes through, if any.
    /// </summary>
    public NetworkCredential? ApplicationLayerCredential { get; }

    public Socket? Socket => _socket;

    /// <summary>
    /// True over TLS.
    /// </summary>
    public bool IsSecure => _innerStream is System.Net.Security.SslStream;

    /// <summary>
    /// Host name the TLS client asked for (server name indication), if any.
    /// </summary>
    public string? HostName => _innerStream is System.Net.Security.SslStream { IsServer: true } sslStream && !string.IsNullOrEmpty(sslStream.TargetHostName) ? sslStream.TargetHostName : null;

    /// <summary>
    /// True while the socket is connected (a closed peer makes a readable socket with no data).
    /// </summary>
    public bool IsConnected => !_disposed && (_socket == null || _socket.IsConnected(false));

    public override bool CanRead => !_disposed;
    public override bool CanSeek => false;
    public override bool CanWrite => !_disposed;
    public override bool CanTimeout => true;
    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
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

    public override void Flush()
    {
        if (_writeBuffer.Length > 0)
        {
            _innerStream.Write(_writeBuffer.GetBuffer(), 0, (int)_writeBuffer.Length);
            _writeBuffer.SetLength(0);
        }
        _innerStream.Flush();
    }

    private bool FillReadBuffer()
    {
        if (_readPosition < _readLength)
            return true;
        // what was written is sent before waiting for an answer
        if (_writeBuffer.Length > 0)
            Flush();
        _readPosition = 0;
        _readLength = _innerStream.Read(_readBuffer, 0, _readBuffer.Length);
        return _readLength > 0;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (count == 0 || !FillReadBuffer())
            return 0;
        var read = Math.Min(count, _readLength - _readPosition);
        Array.Copy(_readBuffer, _readPosition, buffer, offset, read);
        _readPosition += read;
        return read;
    }

    public override int ReadByte() => FillReadBuffer() ? _readBuffer[_readPosition++] : -1;

    public override void Write(byte[] buffer, int offset, int count)
    {
        _writeBuffer.Write(buffer, offset, count);
        if (_writeBuffer.Length >= 1 << 16)
            Flush();
    }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_disposed)
        {
            try { Flush(); }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (NotSupportedException) { }
            _disposed = true;
            try { _innerStream.Dispose(); }
            catch (IOException) { }
            _socket?.TryShutdownAndClose();
        }
        base.Dispose(disposing);
    }
}
