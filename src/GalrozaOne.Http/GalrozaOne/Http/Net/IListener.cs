using System;
using System.Net;
using System.Net.Sockets;

namespace GalrozaOne.Http.Net;

/// <summary>
/// Describes basic behavior of a Listener, i.e. something that listens to HTTP sockets and give sockets to the main  implementation
/// </summary>
public interface IListener : IDisposable
{
    /// <summary>
    /// Starts the listener.
    /// </summary>
    void StartListen(ListenerConnect dispatch);

    /// <summary>
    /// Stops the listener
    /// </summary>
    void StopListen();

    /// <summary>
    /// Registers an endpoint
    /// </summary>
    bool TryRegister(IPAddress ipAddress, int port, bool ssl);
}

/// <summary>
/// Called back when new socket is ready.
/// </summary>
public delegate void ListenerConnect(Socket newSocket, bool ssl, Action keepAlive);
