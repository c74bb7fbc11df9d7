using System;
using System.IO;

namespace GalrozaOne.Remoting;

/// <summary>
///     A message exchanged between client and server
/// </summary>
public interface IMessage : IDisposable
{
    /// <summary>
    ///     Gets the origin.
    /// </summary>
    byte Origin { get; }

    /// <summary>
    ///     Gets the request stream.
    /// </summary>
    Stream RequestStream { get; }

    /// <summary>
    ///     Gets the response stream.
    /// </summary>
    /// <returns>Response stream</returns>
    Stream GetResponseStream();
}

/// <summary>
///     Messaging client
/// </summary>
public interface IMessagingClient : IDisposable
{
    /// <summary>
    ///     Pings the server.
    /// </summary>
    void Ping();

    /// <summary>
    ///     Sends a message.
    /// </summary>
    /// <param name="origin">The origin.</param>
    /// <returns>The message</returns>
    IMessage Send(byte origin);
}

/// <summary>
///     Messaging server
/// </summary>
public interface IMessagingServer : IDisposable
{
    /// <summary>
    ///     Occurs when a message is received.
    /// </summary>
    event EventHandler<MessageEventArgs> Message;

    /// <summary>
    ///     Starts the server.
    /// </summary>
    void Start();
}
