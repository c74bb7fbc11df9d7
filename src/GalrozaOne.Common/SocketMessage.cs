/*
 * Wraps a connected socket as a message whose request and response are the same network stream. A
 * one-byte origin handshake starts the connection: one end uses the constructor that sends the
 * byte and the peer uses the one that receives it, so the two ends must pair opposite
 * constructors. Disposal flushes, then shuts down the socket and disposes the stream, tolerating
 * failures.
 */
using System;
using System.IO;
using System.Net.Sockets;
using GalrozaOne;
using GalrozaOne.Http.Utility;
using GalrozaOne.Remoting;

[GalrozaOne.Aspect.LightDispose]
sealed class SocketMessage : IMessage, IDisposable, IAutoDisposable
{
    private Socket _socket;
    private NetworkStream _stream;
    private readonly byte _origin;

    public SocketMessage(Socket socket, byte origin)
    {
        // The byte is sent before the stream exists, so it is the first thing the peer reads.
        socket.Send(new ReadOnlySpan<byte>(in origin));
        _origin = origin;
        Initialize(socket);
    }

    public SocketMessage(Socket socket)
    {
        // If Receive gets no byte because the peer closed, the origin stays byte.MaxValue.
        byte value = byte.MaxValue;
        socket.Receive(new Span<byte>(ref value));
        _origin = value;
        Initialize(socket);
    }

    public byte Origin
       {
        get
        {
            return _origin;
        }
    }

    public Stream RequestStream
       {
        get
        {
            return _stream;
        }
    }

    public Stream GetResponseStream()
    {
        // This returns the same stream as RequestStream, so reads and writes share one connection.
        return _stream;
    }

    private void Initialize(Socket socket)
    {
        _socket = socket;
        // Closing lingers up to 300 seconds, and reads and writes time out after 300000 ms.
        int lingerSeconds = 300;
        int timeout = lingerSeconds * 1000;
        _socket.LingerState = new LingerOption(enable: true, lingerSeconds);
        _stream = new SafeNetworkStream(socket, false)
        {
            ReadTimeout = timeout,
            WriteTimeout = timeout
        };
    }

    void IAutoDisposable.LightDispose(bool disposing)
    {
        // Flushing happens before the fields are cleared so buffered output is sent before
        // shutdown.
        _stream?.Flush();
        Socket socket = _socket;
        // Fields are nulled first, so a second call finds nothing to flush or close.
        _socket = null;
        NetworkStream networkStream = _stream;
        _stream = null;
        if (socket != null)
        {
            try
            {
                SocketUtility.TryShutdownAndClose(socket);
            }
            catch (SocketException)
            {
            }
        }
        if (networkStream != null) {
            try {
                networkStream.Dispose();
            } catch {
            }
        }
    }

    public void Dispose()
    {
        GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }
}
