/*
 * Opens a TCP socket to an end point: the ConnectProxy delegate gets the first chance, and
 * otherwise the socket connects directly.
 */
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Http.Net;
using GalrozaOne.Http.Utility;

namespace GalrozaOne.Net.Proxy;

public static class ProxyTypeExtensions
{
    public static Socket Connect(this ConnectProxy connectProxy, EndPoint endPoint,
        TimeSpan? transferTimeout = null, TimeSpan? connectTimeout = null)
    {
        // A null delegate and a null result from it both fall through to a direct IPv4 connection;
        // the timeouts below apply only on that path.
        var proxyConnection = connectProxy?.Invoke(endPoint);
        if (proxyConnection != null)
            return proxyConnection;
        var tcpSocket = SocketUtility.Create(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // transferTimeout becomes the send and receive timeouts in milliseconds; for example, 30
        // seconds gives 30000.
        if (transferTimeout != null)
            tcpSocket.SendTimeout = tcpSocket.ReceiveTimeout = (int)transferTimeout.Value.TotalMilliseconds;
        if (connectTimeout != null)
            SocketUtility.Connect(tcpSocket, endPoint.GetHost(), endPoint.GetPort(), connectTimeout.Value);
        else
            tcpSocket.Connect(endPoint.GetHost(), endPoint.GetPort());
        if (!tcpSocket.Connected)
            throw new SocketException();
        return tcpSocket;
    }
}
