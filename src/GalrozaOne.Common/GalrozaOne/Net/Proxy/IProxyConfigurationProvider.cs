namespace GalrozaOne.Net.Proxy;

/// <summary>
///     Provides proxy configuration
/// </summary>
public interface IProxyConfigurationProvider
{
    /// <summary>
    ///     Gets the proxy configuration
    /// </summary>
    /// <value>The proxy configuration.</value>
    ProxyConfiguration ProxyConfiguration { get; }
}
