/*
 * Adapts a ProxyConfiguration to IWebProxy: the destination's host and port go to its HttpProxy
 * callback, whose endpoint becomes the proxy URI and whose credentials are stored on the instance.
 * No destination is bypassed.
 */
using System;
using System.Net;
using GalrozaOne.Http.Utility;
using GalrozaOne.Net.Proxy;

sealed class ConfiguredWebProxy : IWebProxy
{
    private readonly ProxyConfiguration _proxy;
    private ICredentials? _credentials;

    public ConfiguredWebProxy(ProxyConfiguration proxy)
    {
        _proxy = proxy;
    }

    public ICredentials? Credentials { get => _credentials; set => _credentials = value; }

    public Uri? GetProxy(Uri destination)
    {
        if (_proxy?.HttpProxy == null)
            return null;
        var proxy = _proxy.HttpProxy(new DnsEndPoint(destination.Host, destination.Port));
        // Overwritten on every lookup, so it holds the credentials for the most recent
        // destination.
        Credentials = proxy.Item2;
        // The scheme is https only when the proxy port is 443, otherwise http.
        return new Uri($"{(EndPointUtility.GetPort(proxy.Item1) == 443 ? Uri.UriSchemeHttps : Uri.UriSchemeHttp)}://{proxy.Item1}")!;
    }

    public bool IsBypassed(Uri destination) => false;

}
