/*
 * Connects to a target host through a SOCKS4 proxy using the proxy client library; it serves proxy
 * URIs whose scheme is "socks".
 */
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Utility;
using Starksoft.Net.Proxy;

namespace GalrozaOne.Net.Proxy;

public class Socks4ProxyConnectionProvider : IProxyConnectionProvider
{
    private readonly ProxyClientFactory _proxyClientFactory = new();

    public string ProxySchema => "socks";

    public Socket? ConnectSocket(string proxyHost, int proxyPort, string targetHost, int targetPort, NetworkCredential? proxyCredential)
    {
        // A new client is built on each call, for the given proxy host and port.
        var proxyClient = _proxyClientFactory.CreateProxyClient(ProxyType.Socks4, proxyHost, proxyPort);
        try
        {
            var socket = proxyClient.CreateConnection(targetHost, targetPort).Client;
            var proxyTimeout = TimeSpan.FromSeconds(30);
            // Send and receive timeouts are fixed at 30 seconds, which is 30000 ms.
            socket.SendTimeout = socket.ReceiveTimeout = (int)proxyTimeout.TotalMilliseconds;
            return socket;
        }
        catch (ProxyException pe)
        {
            // Library proxy errors are rethrown as IOException, with the original exception kept
            // as the inner exception.
            throw new IOException("SOCKS4 proxy exception", pe);
        }
    }
}
