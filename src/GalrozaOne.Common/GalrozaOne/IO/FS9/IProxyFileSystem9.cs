namespace GalrozaOne.IO.FS9;

using Net.Proxy;

/// <summary>
/// File systems that implement a proxy
/// </summary>
public interface IProxyFileSystem9
{
    /// <summary>
    /// Sets the proxy.
    /// </summary>
    /// <param name="proxyConfiguration">The proxy configuration.</param>
    void SetProxy(ProxyConfiguration proxyConfiguration);
}
