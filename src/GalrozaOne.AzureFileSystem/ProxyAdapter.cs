using System;
using System.Net;
using GalrozaOne.Http.Utility;
using GalrozaOne.Net.Proxy;

/// <summary>
/// Adapter for generic proxy to .NET own proxy interface
/// </summary>
/// <seealso cref="IWebProxy" />
internal sealed class ProxyAdapter : IWebProxy
{
    private readonly ProxyConfiguration proxyConfiguration;
    private ICredentials credentials;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProxyAdapter"/> class.
    /// </summary>
    /// <param name="proxyConfiguration">The proxy configuration.</param>
    public ProxyAdapter(ProxyConfiguration proxyConfiguration)
    {
        this.proxyConfiguration = proxyConfiguration;
    }

    public ICredentials Credentials
    {
        get { return credentials; }
        set { credentials = value; }
    }

    public Uri GetProxy(Uri destination)
    {
        if (proxyConfiguration?.HttpProxy == null)
            return null;
        // The proxy is chosen per destination host and port. Its credentials overwrite Credentials
        // on each call, so the last lookup decides what is exposed.
        var proxy = proxyConfiguration.HttpProxy(new DnsEndPoint(destination.Host, destination.Port));
        Credentials = proxy.Item2;
        // The scheme is inferred only from the proxy port: 443 gives https, and every other port
        // gives http.
        return new Uri((proxy.Item1.GetPort() == 443 ? Uri.UriSchemeHttps : Uri.UriSchemeHttp) + "://" + proxy.Item1);
    }

    public bool IsBypassed(Uri host)
    {
        // No destination is ever bypassed, so routing is left entirely to GetProxy.
        return false;
    }
}
