namespace GalrozaOne.Net.Proxy
{
    /// <summary>
    /// Fixed proxy configuration provider
    /// </summary>
    public class ProxyConfigurationProvider : IProxyConfigurationProvider
    {
        /// <summary>
        /// The proxy configuration
        /// </summary>
        private readonly ProxyConfiguration? _proxyConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyConfigurationProvider"/> class.
        /// </summary>
        /// <param name="proxyConfiguration">The proxy configuration.</param>
        public ProxyConfigurationProvider(ProxyConfiguration? proxyConfiguration) => _proxyConfiguration = proxyConfiguration;

        /// <summary>
        /// Gets the proxy configuration.
        /// </summary>
        /// <value>
        /// The proxy configuration.
        /// </value>
        public ProxyConfiguration? ProxyConfiguration => _proxyConfiguration;
    }
}
