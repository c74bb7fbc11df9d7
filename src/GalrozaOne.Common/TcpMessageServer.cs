using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Events;
using GalrozaOne.Http;
using GalrozaOne.Http.Net.Tcp;
using GalrozaOne.Net;
using GalrozaOne.Remoting;
using GalrozaOne.Threading;

/// <summary>
/// Message server (listener)
/// </summary>
/// <seealso cref="GalrozaOne.Remoting.IMessagingServer" />
[LightDispose]
internal sealed class TcpMessageServer : IMessagingServer, IDisposable, IAutoDisposable
{
    /// <summary>
    /// Event raised when message receive
    /// </summary>
    public event EventHandler<MessageEventArgs>? Message;
    /// <summary>
    /// TCP listener
    /// </summary>
    private TcpSocketListener? listener;
    /// <summary>
    /// Message server constructor
    /// </summary>
    /// <param name="port">port to listen to</param>
    /// <param name="listenerRange">The listen scope</param>
    public TcpMessageServer(int port = 6318, IPListenerRange listenerRange = IPListenerRange.Loopback)
    {
        // Stays null when the range yields no address, so nothing is registered and the listener
        // has no endpoint.
        IPAddress? registeredAddress = null;
        // The listener is built with the current fiber's thread context, so the calling thread
        // decides where callbacks run.
        listener = new TcpSocketListener(null, null, false, true, false, false, Fiber.Current.ThreadContext, null, null);
        // Only the first address of the range is registered, even when the range yields several.
        foreach (var address in IPListenerRangeUtility.GetAddresses(listenerRange).Take(1))
        {
            registeredAddress = address;
            listener.Register(registeredAddress, port, false);
        }
    }

    /// <summary>
    /// Starts message server listening
    /// </summary>
    public void Start() => listener!.StartListen(ListenerConnect);

    /// <summary>
    /// Gets the empty buffer, used to send "no message". Client can't accept null message.
    /// </summary>
    /// <value>
    /// The empty buffer.
    /// </value>
    private static readonly byte[] EmptyBuffer = new byte[1];

    /// <summary>
    /// Called when connected to a client: reads the first bytes
    /// </summary>
    /// <param name="socket">The socket, connected to a client.</param>
    /// <param name="poolConnection">if set to <c>true</c> connection is pooled.</param>
    /// <param name="release">The callback to call to release socket connection; if there is no callback, then it is not a pooled connection.</param>
    /// <returns>true: the connection was served.</returns>
    private bool ListenerConnect(Socket socket, bool poolConnection, Action? release)
    {
        ListenerConnect(socket);
        return true;
    }

    /// <summary>
    /// Called when client is connected.
    /// </summary>
    /// <param name="socket">The socket.</param>
    private void ListenerConnect(Socket socket)
    {
        // Socket and IO errors from a client that dropped or sent a bad message are swallowed, so
        // one failing connection never stops the listener.
        try
        {
            // The message is disposed once the handlers return, so handlers must finish using it
            // inside the event call.
            using var message = new SocketMessage(socket);
            var origin = message.Origin;
            // A default origin marks a ping: one byte is sent back instead of raising the event.
            if (origin == default)
            {
                // lack of origin means PING
                socket.Send(EmptyBuffer, 0, EmptyBuffer.Length, SocketFlags.None);
            }
            else
            {
                // Raised on the listener's callback, synchronously, so a slow handler holds this
                // connection open.
                Message.Raise(this, new MessageEventArgs(message));
            }
        }
        catch (SocketException)
        {
        }
        catch (System.IO.IOException)
        {
        }
    }

    /// <summary>
    /// Releases internal objects dependent on the lifespan of this instance.
    /// </summary>
    /// <param name="disposing">Will always be <c>true</c></param>
    public void LightDispose(bool disposing)
    {
        // Copied to a local so a second dispose call sees null and does not stop the listener
        // twice.
        var l = listener;
        if (l != null)
        {
            l.StopListen();
            listener = null;
        }
    }

    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
}
