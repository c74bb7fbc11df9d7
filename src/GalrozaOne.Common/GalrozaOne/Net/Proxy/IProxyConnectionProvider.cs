using System.Net;
using System.Net.Sockets;

namespace GalrozaOne.Net.Proxy;

/// <summary>
///     A proxy connection provider
/// </summary>
public interface IProxyConnectionProvider
{
    /// <summary>
    /// Gets the proxy schema.
    /// </summary>
    /// <value>The proxy schema.</value>
    string ProxySchema { get; }

    /// <summary>
    ///     Creates a connected socket to a remote host through a proxy server
    /// </summary>
    /// <param name="proxyHost">The proxy host.</param>
    /// <param name="proxyPort">The proxy port.</param>
    /// <param name="targetHost">The target host.</param>
    /// <param name="targetPort">The target port.</param>
    /// <param name="proxyCredential">The proxy credential.</param>
    /// <returns></returns>
    Socket ConnectSocket(string proxyHost, int proxyPort, string targetHost, int targetPort, NetworkCredential? proxyCredential);
}
