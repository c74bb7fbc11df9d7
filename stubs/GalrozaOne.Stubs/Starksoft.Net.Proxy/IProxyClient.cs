// Stand-in for Starksoft.Net.Proxy's IProxyClient (proxy client library, not served by a package registry).
using System.Net.Sockets;

namespace Starksoft.Net.Proxy;

public interface IProxyClient
{
    string ProxyHost { get; }
    int ProxyPort { get; }

    /// <summary>Opens a connection to the destination through the proxy.</summary>
    TcpClient CreateConnection(string destinationHost, int destinationPort);
}
