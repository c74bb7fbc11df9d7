using GalrozaOne.Net;

namespace GalrozaOne.Remoting;

/// <summary>
/// Event arguments carrying a message.
/// </summary>
public class MessageEventArgs(IMessage message) : EventArgs
{
    /// <summary>
    /// Gets the message.
    /// </summary>
    public IMessage Message => message;
}

/// <summary>
/// Messaging class
/// </summary>
public static class Messaging
{
    /// <summary>
    /// Creates a server, using sockets
    /// </summary>
    /// <param name="port">The port.</param>
    public static IMessagingServer CreateSocketServer(int port = 6318)
    {
        // Listens only on loopback, so only local processes can connect.
        return new TcpMessageServer(port, IPListenerRange.Loopback);
    }

    /// <summary>
    /// Creates a client with sockets
    /// </summary>
    /// <param name="port">The port.</param>
    /// <param name="targetProcessID">The target process identifier.</param>
    /// <returns>Messaging client</returns>
    public static IMessagingClient CreateSocketClient(int port = 6318, int targetProcessID = 0)
    {
        // The target process identifier is not passed on to the client.
        return new SocketMessagingClient(port, null);
    }
}
