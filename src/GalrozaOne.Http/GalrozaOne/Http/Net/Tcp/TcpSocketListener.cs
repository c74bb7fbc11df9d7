/*
 * Accepts TCP connections on the registered endpoints and passes each socket, with its SSL flag
 * and a callback, to a dispatch delegate on a worker started by StartWorker. Each endpoint has a
 * watcher that starts a listener thread, checks its activity and restarts it after unexpected
 * errors. The listener pulls sockets from Accept, which polls and accepts new connections and
 * moves any connection whose remote address is over its pending limit into a delayed queue. That
 * queue is retried only when a poll brings no new connection. EndAccept marks the remote endpoint
 * as pending while it dispatches, and CanAccept counts those marks under a lock on
 * _pendingEndPoints.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GalrozaOne.Http.Thread;
using GalrozaOne.Http.Utility;
using FormattableString = System.FormattableString;

namespace GalrozaOne.Http.Net.Tcp;

using ListenerConnect = Func<Socket, bool, Action, bool>;

/// <summary>
/// TCP socket listener
/// </summary>
public class TcpSocketListener : SocketListener5<ListenerConnect>
{
    /// <summary>
    /// Stores the logging, threading and limit settings: a null logger becomes a no-op and the
    /// thread span delay defaults to 30 minutes. With no port nothing is registered; with a port,
    /// the IPv6 wildcard is used when allowed and available, otherwise the IPv4 wildcard.
    /// </summary>
    public TcpSocketListener(HttpLogger? logger, int? port = null, bool ssl = false, bool allowIPv6 = true, bool useThreadPool = true, bool checkDeadSocketThread = true, IThreadContext? threadContext = null, TimeSpan? threadSpanStartDelay = null, Func<IPAddress, int?>? getMaximumPendingConnectionsPerSocket = null)
    {
        Logger = logger ?? ((_, _) => { });
        CheckDeadSocketThread = checkDeadSocketThread;
        ThreadSpanStartDelay = threadSpanStartDelay ?? TimeSpan.FromMinutes(30);
        UseThreadPool = useThreadPool;
        ThreadContext = threadContext;
        GetMaximumPendingConnectionsPerSocket = getMaximumPendingConnectionsPerSocket;

        if (port == null) return;

        if (allowIPv6 && HasIPv6())
            Register(IPAddress.IPv6Any, port.Value, ssl, SocketType.Stream, ProtocolType.Tcp);
        else
            Register(IPAddress.Any, port.Value, ssl, SocketType.Stream, ProtocolType.Tcp);
    }

    /// <summary>
    /// Listener on a port, for IPv4, IPv6 or both (an IPv6 socket in dual mode takes both).
    /// </summary>
    public TcpSocketListener(int port, bool ipv4, bool ipv6, IThreadContext? threadContext = null, HttpLogger? logger = null, bool ssl = false)
        : this(logger, null, ssl, ipv6, true, true, threadContext)
    {
        // The chained constructor got no port, so registration happens only here; if neither flag
        // is set, or only ipv6 is set without IPv6 support, nothing is registered.
        if (ipv6 && HasIPv6())
            Register(IPAddress.IPv6Any, port, ssl, SocketType.Stream, ProtocolType.Tcp);
        else if (ipv4)
            Register(IPAddress.Any, port, ssl, SocketType.Stream, ProtocolType.Tcp);
        // an IPv6 socket takes IPv4 only in dual mode; without IPv4 it is IPv6 only
        if (ipv6 && !ipv4 && HasIPv6())
            foreach (var socketUse in _socketUses.Values)
                socketUse.Socket.DualMode = false;
    }

    protected override void ListenerWatcher(ListenerConnect dispatch, SocketListener5<ListenerConnect>.EndPoint endPoint, string threadNameSuffix)
    {
        OwnedThread? listenerThread = null;
        // Five poll intervals: for example, a one second poll interval gives a five second limit
        // for the activity check.
        var watcherLimit = TimeSpan.FromTicks(_pollInterval.Ticks * 5);
        var listenerActivity = new ListenerActivity();
        while (true)
        {
            try
            {
                // A thread is started only when none is held; after an unexpected error the field
                // is null again, so the next pass starts a fresh one.
                if (listenerThread == null)
                    listenerThread = StartThread($"Listen{endPoint.IPEndPoint.ToDisplayString()}{threadNameSuffix}",
                        _ => Listen(dispatch, endPoint, listenerActivity), true, ThreadKind.Listener);
                ListenerWatcherCheckActivity(endPoint, listenerActivity, watcherLimit);
            }
            catch (ThreadInterruptedException)
            {
                // The listener thread is ended before the watcher leaves, so it is not left
                // running without a watcher.
                if (listenerThread != null) End(listenerThread.Thread);
                break;
            }
            catch (Exception ex)
            {
                // no other place to catch all exceptions
                Logger(HttpLogLevel.Error, $"Unexpected exception in listener for {endPoint}: {ex}");
                var thread = listenerThread?.Thread;
                if (thread != null) End(thread);
                listenerThread = null;
                // The pause stops an error that repeats from restarting the listener in a tight
                // loop.
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(10));
            }
        }
    }

    protected void Listen(ListenerConnect dispatch, EndPoint endPoint, ListenerActivity listenerActivity)
    {
        try
        {
            foreach (var acceptSocket in Accept(endPoint, listenerActivity))
            {
                try
                {
                    // Checked after a socket was already accepted, so a connection that arrives
                    // while stopping is not dispatched.
                    if (IsStopped()) break;
                    // Handing each connection to a worker that runs EndAccept lets this loop go
                    // straight back to accepting.
                    StartWorker(GetAcceptThreadName(acceptSocket.Item2), EndAccept,
                        new AcceptParameters { Dispatch = dispatch, Socket = acceptSocket.Item1, Ssl = endPoint.Ssl, RemoteEndPoint = acceptSocket.Item2 });
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // may happen on port re assignment
                    try { InvalidateEndPointSocket(endPoint); }
                    catch { /* we don't care */ }

                    // shutdown socket
                    acceptSocket.Item1.TryShutdownAndClose();
                }
                catch (Exception)
                {
                    // shutdown socket
                    acceptSocket.Item1.TryShutdownAndClose();
                }
            }
        }
        catch (ThreadInterruptedException)
        { }
    }

    /// <summary>
    /// Runs on the worker: it marks the remote endpoint as pending, dispatches under a thread span
    /// and clears the mark in finally on every exit path, so CanAccept stops counting the
    /// connection once it ends. Errors other than interruption are logged and swallowed.
    /// </summary>
    protected void EndAccept(AcceptParameters parameters, IThreadContext threadContext)
    {
        try
        {
            StartPendingEndpoint(parameters.RemoteEndPoint);
            Logger(HttpLogLevel.Debug, $"new thread for {parameters.RemoteEndPoint.ToDisplayString()}");
            using var threadSpan = CurrentThreadSpan(ThreadSpanStartDelay);
            Logger(HttpLogLevel.Debug, $"dispatching {parameters.RemoteEndPoint.ToDisplayString()}");
            // The callback lets the dispatcher keep the thread span alive and release the pending
            // mark before dispatch returns.
            parameters.Dispatch(parameters.Socket, parameters.Ssl, () => { threadSpan.KeepAlive(); EndPendingEndpoint(parameters.RemoteEndPoint); });
        }
        catch (ThreadInterruptedException)
        {
            // Rethrown so that an interruption of the worker is not logged as a socket error.
            throw;
        }
        catch (ObjectDisposedException disposedEx)
        {
            // may happen on port re assignment
            Logger(HttpLogLevel.Warning, $"Socket {parameters.RemoteEndPoint.ToDisplayString()} already closed from {disposedEx}");
        }
        catch (SocketException)
        {
            // this is likely to be caused by the remote endpoint not being connected
            Logger(HttpLogLevel.Warning, $"Socket {parameters.RemoteEndPoint.ToDisplayString()} not connected");
        }
        catch (Exception ex)
        {
            Logger(HttpLogLevel.Warning, $"Unknown error on socket {parameters.RemoteEndPoint.ToDisplayString()}: {ex}");
        }
        finally
        {
            // here is the responsibility
            EndPendingEndpoint(parameters.RemoteEndPoint);
        }
    }

    /// <summary>
    /// Accepts sockets.
    /// If one is delayed (spam detection), it is delayed until it can be handled.
    /// </summary>
    /// <param name="endPoint">The end point.</param>
    /// <param name="listenerActivity"></param>
    /// <returns></returns>
    protected IEnumerable<(Socket, IPEndPoint)> Accept(EndPoint endPoint, ListenerActivity listenerActivity)
    {
        // The sequence never ends on its own; the caller leaves it by breaking or by interruption.
        // New connections come first, because the delayed queue is read only when GetSocket
        // returned nothing.
        while (true)
        {
            var delayed = GetSocket(endPoint, listenerActivity);
            if (delayed != null)
            {
                if (CanAccept(delayed.Value))
                {
                    yield return delayed.Value;
                    continue;
                }

                Logger(HttpLogLevel.Warning, $"Delaying socket from {delayed.Value.Item2.ToDisplayString()}");
                PushDelayedSocket(delayed.Value);
                continue;
            }

            // Sleep(0) gives up the rest of the time slice before the delayed queue is checked.
            System.Threading.Thread.Sleep(0);

            delayed = PullDelayedSocket();

            if (delayed != null)
            {
                // A short pause, so that a delayed socket which keeps failing the check is not
                // pushed and pulled in a tight loop.
                System.Threading.Thread.Sleep(1);
                if (CanAccept(delayed.Value))
                {
                    yield return delayed.Value;
                    continue;
                }

                // The address is still over its limit, so the socket goes back into the queue for
                // a later idle pass.
                PushDelayedSocket(delayed.Value);
            }
        }
    }

    /// <summary>
    /// Waits up to _pollInterval for a connection and accepts it; it returns null on a timeout or
    /// after any error other than interruption.
    /// </summary>
    private (Socket, IPEndPoint)? GetSocket(EndPoint endPoint, ListenerActivity listenerActivity)
    {
        Socket? socket = null;
        IPEndPoint? remoteEndPoint;
        try
        {
            var listenerSocket = GetEndPointSocket(endPoint, out var socketUse, SocketType.Stream, ProtocolType.Tcp);
            if (SocketUtility.Poll(listenerSocket, _pollInterval, SelectMode.SelectRead))
            {
                // unchecked lets the counter wrap around instead of throwing on overflow.
                unchecked { socketUse.Accepts++; }
                Logger(HttpLogLevel.Debug, $"incoming connection…");
                socket = listenerSocket.Accept();
                // If the remote end point is not an IPEndPoint this is null, and CanAccept then
                // lets the socket through.
                remoteEndPoint = socket.RemoteEndPoint as IPEndPoint;
                Logger(HttpLogLevel.Debug, $"…from {remoteEndPoint.ToDisplayString()}");
                listenerActivity.Increment();
                return (socket, remoteEndPoint!);
            }
            else
            {
                // The counter also rises on timeouts, so an idle listener still shows activity to
                // the watcher.
                listenerActivity.Increment();
            }
        }
        catch (ThreadInterruptedException)
        {
            throw;
        }
        catch (ObjectDisposedException)
        {
            // this happens when port has changed
            try { InvalidateEndPointSocket(endPoint); }
            catch { /* we don't care */ }

            // shutdown socket
            if (socket != null) socket.TryShutdownAndClose();
        }
        catch (Exception)
        {
            // shutdown socket
            if (socket != null) socket.TryShutdownAndClose();
        }

        // Reached on a timeout and after a handled exception.
        return null;
    }

    /// <summary>
    /// Without a limit function, a null remote end point or a null limit for the address, every
    /// connection is accepted.
    /// </summary>
    private bool CanAccept((Socket, IPEndPoint) acceptedSocket)
    {
        if (GetMaximumPendingConnectionsPerSocket == null)
            return true;

        var ipEndPoint = acceptedSocket.Item2;
        if (ipEndPoint == null) return true;

        lock (_pendingEndPoints)
        {
            var now = DateTime.UtcNow;
            var maxConnections = GetMaximumPendingConnectionsPerSocket(ipEndPoint.Address);
            // Only entries whose value is later than the current UTC time count. Example: with a
            // limit of 3, an address with four entries of which two are in the past gives 2 < 3
            // and is accepted; with three future entries, 3 < 3 fails and the socket is delayed.
            return (maxConnections == null
                || (!_pendingEndPoints.TryGetValue(ipEndPoint.Address, out var allAddressPendingEndpoints))
                || allAddressPendingEndpoints.Count(e => e.Value > now) < maxConnections);
        }
    }

    /// <summary>
    /// The TCP listener always registers stream sockets with the TCP protocol.
    /// </summary>
    public override bool TryRegister(IPAddress ipAddress, int port, bool ssl)
    {
        return TryRegister(ipAddress, port, ssl, SocketType.Stream, ProtocolType.Tcp);
    }

    public override void Register(IPAddress ipAddress, int port, bool ssl)
    {
        Register(ipAddress, port, ssl, SocketType.Stream, ProtocolType.Tcp);
    }
}
