using System.Net;
using System.Runtime.CompilerServices;
using GalrozaOne.Exceptions;
using GalrozaOne.Http.Utility;
using GalrozaOne.Remoting;
using GalrozaOne.Utility;

/// <summary>
/// Messaging client over a TCP socket
/// </summary>
/// <seealso cref="GalrozaOne.Remoting.IMessagingClient" />
internal sealed class SocketMessagingClient : IMessagingClient
{
    private readonly IPAddress _address;
    private readonly int _port;

    /// <summary>
    /// Initializes a new instance of the <see cref="SocketMessagingClient"/> class.
    /// </summary>
    /// <param name="port">The port.</param>
    /// <param name="address">The address.</param>
    public SocketMessagingClient(int port = 6318, IPAddress? address = null)
    {
        _address = address ?? IPAddress.Loopback;
        _port = port;
    }

    /// <inheritdoc />
    public void Dispose()
    {
    }

    /// <inheritdoc />
    public void Ping()
    {
        // Option 0 serves as a ping, and reading one response byte confirms the service answered.
        using var message = Send(0);
        using var stream = message.GetResponseStream();
        stream.ReadByte();
    }

    /// <inheritdoc />
    public IMessage Send(byte option)
    {
        var socket = SocketUtility.Create(System.Net.Sockets.AddressFamily.InterNetwork,
            System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        SocketUtility.Connect(socket, _address, _port, UnitsUtility.Seconds(60));
        // A failed connect within the 60-second limit leaves the socket unconnected, so it is
        // closed before throwing.
        if (!socket.Connected)
        {
            SocketUtility.TryShutdownAndClose(socket);
            throw new ConnectionTimeoutException(
                (ExceptionCode)"E0079", new($"socket://{_address}:{_port}"), null);
        }

        // now some network options
        socket.ReceiveTimeout = socket.SendTimeout = (int)UnitsUtility.Seconds(10 * 60).TotalMilliseconds;

        // The returned message owns the socket; callers dispose it, as Ping does.
        return new SocketMessage(socket, option);
    }
}
