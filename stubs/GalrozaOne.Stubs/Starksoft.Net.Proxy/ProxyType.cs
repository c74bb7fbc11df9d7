// Stand-in for Starksoft.Net.Proxy's ProxyType (proxy client library, not served by a package registry).
namespace Starksoft.Net.Proxy;

public enum ProxyType
{
    None,
    Http,
    Socks4,
    Socks4a,
    Socks5
}
