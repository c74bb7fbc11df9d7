/*
 * Chooses a proxy for a URL from a static proxy list and bypass list, both separated by
 * semicolons. The constructor splits the proxy list once into (protocol, address) pairs and the
 * bypass list into trimmed host names. GetProxyForUrl checks the bypass hosts first and, when none
 * matches, searches the pairs by scheme with fallbacks. The selector holds no resources, so
 * Dispose does nothing.
 */
using System.Net.Sockets;
using GalrozaOne.Net.Name;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Proxy;

public class DirectProxyDefinition(string proxyList, string bypassList)
{
    public string ProxyList => proxyList;
    public string BypassList => bypassList;
}

public class DirectProxySelector : IProxySelector
{
    private readonly IReadOnlyList<Tuple<string, string>> _proxyList;
    private readonly IReadOnlyList<string> _bypassHosts;

    public DirectProxySelector(string proxyList, string bypassFor)
    {
        var protocolProxyList = new List<Tuple<string, string>>();
        foreach (var p in proxyList.Split([';'], StringSplitOptions.RemoveEmptyEntries))
        {
            var protocol = "";
            var proxy = p;
            var colon = p.IndexOf('=');
            if (colon >= 0)
            {
                protocol = p.Substring(0, colon);
                proxy = p.Substring(colon + 1);
            }
            else
            {
                if (p.Contains("://"))
                    try
                    {
                        protocol = new Uri(p).Scheme;
                    }
                    catch (UriFormatException)
                    {
                    }
                else
                    protocol = "http";
            }

            protocolProxyList.Add(Tuple.Create(protocol.Trim(), proxy.Trim()));
        }

        _proxyList = protocolProxyList.AsReadOnly();
        // A null bypass list becomes an empty one, so GetProxyForUrl can loop over it
        // unconditionally.
        if (bypassFor != null)
            _bypassHosts = bypassFor.Split([';'], StringSplitOptions.RemoveEmptyEntries).Select(h => h.Trim()).Where(h => !string.IsNullOrEmpty(h))
                .List();
        else
            _bypassHosts = Array.Empty<string>();
    }

    public IReadOnlyList<Tuple<string, string>> ProxyList => _proxyList;

    public IReadOnlyList<string> BypassHosts => _bypassHosts;

    public void Dispose()
    {
    }

    public Uri? GetProxyForUrl(Uri url)
    {
        foreach (var h in BypassHosts)
        {
            // The "<local>" entry bypasses hosts that DnsEx.IsLocalHost accepts. A SocketException
            // from that check is treated as not local, and the loop moves on to the next entry.
            if (h.NoCaseEquals("<local>"))
                try
                {
                    if (DnsEx.IsLocalHost(url.Host))
                        return null;
                    continue;
                }
                catch (SocketException)
                {
                    continue;
                }

            if (h.NoCaseEquals(url.Host))
                return null;
        }

        // Fallback order is an entry for the URL's scheme, then one with an empty protocol, then a
        // socks entry, then the first entry of any kind. The result is null only when the list is
        // empty or a bypass matched.
        return GetProxyForScheme(url.Scheme) ?? GetProxyForScheme("") ?? GetProxyForScheme("socks") ?? GetProxyForScheme(null);
    }

    private Uri? GetProxyForScheme(string? scheme)
    {
        var protocolProxy = ProxyList.FirstOrDefault(p => scheme == null || p.Item1.NoCaseEquals(scheme));
        if (protocolProxy == null)
            return null;
        return GetProxyUri(protocolProxy.Item2, scheme);
    }

    private static Uri GetProxyUri(string proxy, string? scheme)
    {
        if (!proxy.Contains("://"))
            proxy = $"{(scheme.NoCaseEquals("socks") ? "socks" : "http")}://{proxy}";
        return new Uri(proxy);
    }
}
