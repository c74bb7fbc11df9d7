// Stand-in for Starksoft.Net.Proxy's ProxyClientFactory (proxy client library, not served by a package
// registry): creates the SOCKS4 / SOCKS4a clients, the only kinds the code asks for.
namespace Starksoft.Net.Proxy;

public class ProxyClientFactory
{
    public IProxyClient CreateProxyClient(ProxyType type, string proxyHost, int proxyPort) => type switch
    {
        ProxyType.Socks4 => new Socks4ProxyClient(proxyHost, proxyPort, false),
        ProxyType.Socks4a => new Socks4ProxyClient(proxyHost, proxyPort, true),
        _ => throw new ProxyException($"Proxy type {type} is not supported")
    };
}
