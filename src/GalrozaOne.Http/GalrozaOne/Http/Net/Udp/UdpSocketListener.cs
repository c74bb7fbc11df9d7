/*
 * Receives UDP datagrams on a registered endpoint, decodes each one as ASCII text and passes it
 * with the sender's address to a dispatch delegate. Any bytes that delegate returns are sent back
 * to the same sender. Unlike the TCP listener, it handles each message in the watcher's own loop,
 * one at a time, with no worker per message and no pending limit.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GalrozaOne.Http.Thread;
using GalrozaOne.Http.Utility;
using FormattableString = System.FormattableString;

namespace GalrozaOne.Http.Net.Udp;

using ListenerRecv = Func<string, EndPoint?, byte[]>;

public class UdpSocketListener : SocketListener5<ListenerRecv>
{
    /// <summary>
    /// Does the same setup as the TCP listener, but registers datagram sockets with the UDP
    /// protocol when a port is given.
    /// </summary>
    public UdpSocketListener(HttpLogger? logger, int? port = null, bool ssl = false,
        bool allowIPv6 = true, bool useThreadPool = true, bool checkDeadSocketThread = true,
        IThreadContext? threadContext = null, TimeSpan? threadSpanStartDelay = null, 
        Func<IPAddress, int?>? getMaximumPendingConnectionsPerSocket = null
        )
    {
        Logger = logger ?? ((_, _) => { });
        CheckDeadSocketThread = checkDeadSocketThread;
        ThreadSpanStartDelay = threadSpanStartDelay ?? TimeSpan.FromMinutes(30);
        UseThreadPool = useThreadPool;
        ThreadContext = threadContext;
        GetMaximumPendingConnectionsPerSocket = getMaximumPendingConnectionsPerSocket;

        if (port == null) return;

        if (allowIPv6 && HasIPv6())
            Register(IPAddress.IPv6Any, port.Value, ssl, SocketType.Dgram, ProtocolType.Udp);
        else
            Register(IPAddress.Any, port.Value, ssl, SocketType.Dgram, ProtocolType.Udp);
    }

    /// <summary>
    /// A slow dispatch delays the next receive, because every datagram is handled in this one loop.
    /// </summary>
    protected override void ListenerWatcher(ListenerRecv dispatch, SocketListener5<ListenerRecv>.EndPoint endPoint, string threadNameSuffix)
    {
        try
        {
            var socket = GetEndPointSocket(endPoint, out _, SocketType.Dgram, ProtocolType.Udp);
            // ReceiveFrom overwrites this with each sender's address, which is then used as the
            // reply target.
            System.Net.EndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // The same buffer is reused for every datagram, and a single receive reads at most
            // 4096 bytes.
            var buffer = new byte[4096];
            if (socket == null)
            {
                Logger(HttpLogLevel.Failure, $"no listener socket created");
                return;
            }

            while (true)
            {
                try
                {
                    Logger(HttpLogLevel.Debug, $"start waiting udp message");
                    // A timeout of -1 waits with no limit until the socket is readable.
                    socket.Poll(-1, SelectMode.SelectRead);
                    var length = socket.ReceiveFrom(buffer, buffer.Length, SocketFlags.None, ref remoteEndPoint);
                    // ASCII decoding turns each byte above 127 into '?'.
                    var reply = dispatch(Encoding.ASCII.GetString(buffer, 0, length), remoteEndPoint);
                    // A null or empty reply means no answer is sent.
                    if (reply == null || reply.Length <= 0)
                        continue;
                    socket.Poll(-1, SelectMode.SelectWrite);
                    socket.SendTo(reply, SocketFlags.None, remoteEndPoint);
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // may happen on port re assignment
                    socket = GetEndPointSocket(endPoint, out _, SocketType.Dgram, ProtocolType.Udp);
                }
                catch (Exception ex) when (socket != null)
                {
                    Logger(HttpLogLevel.Error, $"udp message handling failed: {ex}");
                }
            }
            // Reached only after an interruption breaks the loop.
            socket.Dispose();
        }
        catch (Exception ex)
            // no other place to catch all exceptions
        {
            Logger(HttpLogLevel.Error, $"Unhandled exception in UdpSocketListener: {ex}");
        }
    }

    public override bool TryRegister(IPAddress ipAddress, int port, bool ssl)
    {
        return TryRegister(ipAddress, port, ssl, SocketType.Dgram, ProtocolType.Udp);
    }

    public override void Register(IPAddress ipAddress, int port, bool ssl)
    {
        Register(ipAddress, port, ssl, SocketType.Dgram, ProtocolType.Udp);
    }
}
