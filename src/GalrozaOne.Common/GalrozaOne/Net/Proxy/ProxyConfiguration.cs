using System;
using GalrozaOne.Http;
using GalrozaOne.Http.Net;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Proxy
{
    /// <summary>
    /// Pairs the proxy used for tunnelled connections with the one used for plain HTTP requests;
    /// either may be null, meaning that kind of traffic goes direct.
    /// </summary>
    public class ProxyConfiguration : IEquatable<ProxyConfiguration>
    {
        private readonly ConnectProxy? _connectProxy;
        private readonly HttpProxy? _httpProxy;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyConfiguration"/> class.
        /// </summary>
        /// <param name="connectProxy">The connect proxy.</param>
        /// <param name="httpProxy">The HTTP proxy.</param>
        public ProxyConfiguration(ConnectProxy? connectProxy, HttpProxy? httpProxy)
        {
            _connectProxy = connectProxy;
            _httpProxy = httpProxy;
        }

        /// <summary>
        /// Gets the connect proxy.
        /// </summary>
        /// <value>
        /// The connect proxy.
        /// </value>
        public ConnectProxy? ConnectProxy => _connectProxy;

        /// <summary>
        /// Gets the HTTP proxy.
        /// </summary>
        /// <value>
        /// The HTTP proxy.
        /// </value>
        public HttpProxy? HttpProxy => _httpProxy;

        /// <summary>
        /// Kept consistent with Equals: reference-equal proxies give equal hash codes, and a null
        /// proxy goes through GetSafeHashCode rather than being dereferenced.
        /// </summary>
        public override int GetHashCode() => ConnectProxy.GetSafeHashCode() ^ HttpProxy.GetSafeHashCode();

        /// <summary>
        /// Equality is by proxy identity, not by proxy settings, so two configurations built from
        /// separate but identical proxy objects compare unequal.
        /// </summary>
        public bool Equals(ProxyConfiguration? other)
        {
            if (other is null) return false;
            return ReferenceEquals(ConnectProxy, other.ConnectProxy) && (ReferenceEquals(HttpProxy, other.HttpProxy));
        }

        public override bool Equals(object? obj) => Equals(obj as ProxyConfiguration);
    }

    public static class ProxyConfigurationExtensions
    {
        /// <summary>
        /// Creates the HTTP client parameters.
        /// </summary>
        /// <param name="proxyConfiguration">The proxy configuration.</param>
        /// <returns>HTTP client parameters</returns>
        public static HttpClientParameters CreateHttpClientParameters(this ProxyConfiguration? proxyConfiguration) => new()
        {
            ConnectProxy = proxyConfiguration?.ConnectProxy,
            HttpProxy = proxyConfiguration?.HttpProxy,
            RetryParameters = 30.Seconds(),
        };

        /// <summary>
        /// Tries a second well-known host only when the first probe fails, so a single unreachable
        /// site does not report the network as down.
        /// </summary>
        public static bool HasInternet(this ProxyConfiguration? proxyConfiguration)
        {
            var internetUri = new Uri("https://internet.com");
            if (Net.Probe.Network.NetworkProbeProvider.HasInternet(internetUri, proxyConfiguration))
                return true;
            var googleUri = new Uri("https://google.com");
            return Net.Probe.Network.NetworkProbeProvider.HasInternet(googleUri, proxyConfiguration);
        }
    }
}
