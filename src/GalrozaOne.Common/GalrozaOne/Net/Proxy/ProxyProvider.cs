/*
 * Turns proxy descriptions into a ProxyConfiguration whose two delegates decide, for each target
 * end point, whether to go through a proxy. Descriptions given as strings are parsed first, and
 * all descriptions are tried in order. Each one is checked for DNS and TCP reachability, then
 * resolved to an IProxySelector from the platform's system proxy provider, and the resulting pair
 * is kept in a cache keyed by description. The first description marked found wins, even when it
 * yields no selector. Later, the delegates ask that selector for a proxy URI and either open a raw
 * socket through the provider matching its scheme or return an HTTP proxy end point with
 * credentials.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Cache;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.Net;
using GalrozaOne.Http.Utility;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Utility;
using GalrozaOne.Utility;
using static GalrozaOne.Log.Event9;

namespace GalrozaOne.Net.Proxy;

/// <summary>
/// All-in-one proxy system: gets the system proxy, tells type, connects...
/// </summary>
public static class ProxyProvider
{
    /// <summary>
    /// DNS request timeout
    /// </summary>
    private static readonly TimeSpan DnsTimeout = 5.Seconds();

    /// <summary>
    /// The system proxy provider
    /// </summary>
    private static readonly Lazy<ISystemProxyProvider> SystemProxyProvider = new(PlatformProvider.GetImplementation<ISystemProxyProvider>);

    /// <summary>
    /// The proxy connection providers
    /// </summary>
    private static readonly IProxyConnectionProvider[] ProxyConnectionProviders = [new HttpProxyConnectionProvider(), new Socks4ProxyConnectionProvider()];

    /// <summary>
    /// The proxy cache
    /// </summary>
    private static readonly ICache<ProxyDescription, (IProxySelector? ProxySelector, bool Found)> ProxyCache = new MemoryCache<ProxyDescription, (IProxySelector? ProxySelector, bool Found)>(true);

    /// <summary>
    /// Resolved on first use through the Lazy field, so the platform implementation is looked up
    /// once and then shared by every call below.
    /// </summary>
    private static ISystemProxyProvider ProxyEnvironment() => SystemProxyProvider.Value;

    /// <summary>
    /// ConnectSocket uses SingleOrDefault over this array, so at most one provider may match a
    /// given scheme; if two match, it throws.
    /// </summary>
    private static IProxyConnectionProvider[] ProxyConnectionProviderDescriptors() => ProxyConnectionProviders;

    /// <summary>
    /// Sends a single description through the same list path as strings, so it also gets the
    /// reachability check, the cache and the found rule.
    /// </summary>
    public static ProxyConfiguration GetProxyConfiguration(ProxyDescription proxyDescription)
    {
        var proxyOrPac = GetProxySelector(new[] { proxyDescription });
        return GetProxyConfiguration(proxyOrPac);
    }

    /// <summary>
    /// Each string is parsed; a string that fails to parse is logged and treated as Auto.
    /// </summary>
    public static ProxyConfiguration GetProxyConfiguration(IEnumerable<string> proxyDescriptions)
    {
        var proxyOrPac = GetProxySelector(proxyDescriptions);
        return GetProxyConfiguration(proxyOrPac);
    }

    /// <summary>
    /// Both delegates capture the selector. A null selector gives a configuration with no
    /// ConnectProxy, which Connect treats as a direct connection.
    /// </summary>
    private static ProxyConfiguration GetProxyConfiguration(IProxySelector? proxyOrPac)
    {
        if (proxyOrPac != null)
            return new ProxyConfiguration(new ConnectProxy(endPoint => ConnectSocket(proxyOrPac, endPoint)), new HttpProxy(endPoint => GetProxy(proxyOrPac, endPoint)));
        return new ProxyConfiguration(null, null);
    }

    /// <summary>
    /// Throws ConnectionException with a separate code for each case: an empty host, a host
    /// resolving to no addresses, a DNS socket failure, a TCP connect failure and an I/O error. A
    /// description without ProxyOrPac passes unchecked.
    /// </summary>
    public static void CheckProxyConnection(ProxyDescription proxyDescription)
    {
        if (proxyDescription.ProxyOrPac is null)
            return;
        if (proxyDescription.ProxyOrPac.Host.IsNullOrEmpty())
            throw new ConnectionException("E4117", proxyDescription.ProxyOrPac, null);
        // check the proxy exists
        try
        {
            // The lookup is bounded by DnsTimeout, which is 5 seconds.
            if (!ArrayHelpers.HasItems(DnsEx.GetHostAddresses(proxyDescription.ProxyOrPac.Host, DnsTimeout)))
                throw new ConnectionException("E4070", proxyDescription.ProxyOrPac, null);
        }
        catch (SocketException se)
        {
            throw new ConnectionException("E4127", proxyDescription.ProxyOrPac, se);
        }
        try
        {
            // Calling Connect on a null ConnectProxy skips any proxy and dials the host directly,
            // with DnsTimeout as the connect timeout. The socket is disposed at once because only
            // reachability matters.
            using var proxySocket = ((ConnectProxy?)null).Connect(new DnsEndPoint(proxyDescription.ProxyOrPac.Host, proxyDescription.ProxyOrPac.GetSafePort()), connectTimeout: DnsTimeout);
        }
        catch (SocketException se)
        {
            throw new ConnectionException("E4137", proxyDescription.ProxyOrPac, se);
        }
        catch (IOException ioe)
        {
            throw new ConnectionException("E4141", proxyDescription.ProxyOrPac, ioe);
        }
    }

    /// <summary>
    /// If the platform cannot load the PAC script, the failure is logged and null is returned,
    /// which callers treat as no proxy.
    /// </summary>
    private static IProxySelector? LoadPac(Uri? pacUri)
    {
        if (pacUri is null)
            return null;
        var proxySelector = ProxyEnvironment().LoadPacScript(pacUri);
        if (proxySelector is null)
            ProxyError.Write(pacUri.ToString());

        return proxySelector;
    }

    private static IProxySelector? GetProxySelector(IEnumerable<string?>? proxyDescriptions)
    {
        // Null entries are dropped, and Select is lazy, so literals after the first found
        // description are never parsed.
        return proxyDescriptions == null ? null : GetProxySelector(proxyDescriptions.WhereNonNull().Select(ParseProxyDescription));
    }

    private static IProxySelector? GetProxySelector(IEnumerable<ProxyDescription> proxyDescriptions)
    {
        // Returns the selector of the first description whose lookup is found, even if that
        // selector is null. For example, a None description placed before an Auto one gives no
        // proxy, and Auto is never tried. Returns null only when no description is found.
        foreach (var proxyDescription in proxyDescriptions)
        {
            (IProxySelector? proxySelector, var found) = GetProxySelector(proxyDescription);
            if (!found)
                continue;
            return proxySelector;
        }

        return null;
    }

    private static ProxyDescription ParseProxyDescription(string literal)
    {
        try
        {
            return ProxyDescription.FromLiteral(literal);
        }
        catch (ArgumentException)
        {
            ProxyError.GetLog9Entry(literal).Write();
        }

        return ProxyDescription.Auto;
    }

    private static (IProxySelector? ProxySelector, bool Found) GetProxySelector(ProxyDescription proxyDescription)
    {
        // Any exception from the reachability check or from resolution becomes (null, false), so
        // the loop moves on to the next description instead of failing. That pair is what the
        // cache holds for this description.
        return ProxyCache.Get(proxyDescription, wpd =>
        {
            try
            {
                CheckProxyConnection(wpd);
                return GetProxySelectorInternal(proxyDescription);
            }
            catch
            {
                return (null, false);
            }
        });
    }

    private static (IProxySelector? ProxySelector, bool Found) GetProxySelectorInternal(ProxyDescription proxyDescription)
    {
        // Every explicit type reports found, even when no selector comes out, which stops the
        // search at that description; only Auto can report not found.
        if (proxyDescription is not ProxyDescription wpd)
            return (null, true);
        switch (wpd.Type)
        {
            case ProxyDescriptionType.None:
                ProxyNoneExplicit.Write();
                return (null, true);
            case ProxyDescriptionType.Auto:
                // Sources are tried in this fixed order, and the first non-null selector wins:
                // WPAD URL, then PAC URL, then direct proxy settings, then AutoPac.
                var proxySelector = AutoIndirect() ?? AutoWpad() ?? AutoDirect() ?? AutoPac();
                return proxySelector is null ? (null, false) : (proxySelector, true);
            case ProxyDescriptionType.Wpad:
                var wpadPacUri = ProxyEnvironment().GetWpadScriptUrl();
                ProxyWpadExplicit.Write(wpadPacUri?.ToString());
                // An explicit WPAD request counts as found even when no URL is configured or the
                // script fails to load; in that case there is no proxy.
                return (LoadPac(wpadPacUri), true);
            case ProxyDescriptionType.Custom:
            {
                ProxyDirectExplicit.Write(wpd.ToLiteral());
                // The description's own proxy becomes a direct proxy definition for the platform
                // selector, rather than being read from system settings.
                return (ProxyEnvironment().GetDirectProxySelector(new DirectProxyDefinition(wpd.ProxyOrPac.ToString(), "<local>")), true);
            }
            case ProxyDescriptionType.Pac:
                ProxyPacExplicit.Write(wpd.ToLiteral());
                return (LoadPac(wpd.ProxyOrPac), true);
        }

        throw new ArgumentOutOfRangeException();
    }

    private static IProxySelector? AutoPac()
    {
        return null;
    }

    /// <summary>
    /// Needs both the UseDirectProxy switch and a configured URL; if either is missing it returns
    /// null, and Auto moves on.
    /// </summary>
    private static IProxySelector? AutoDirect()
    {
        if (!ProxyEnvironment().UseDirectProxy)
            return null;
        var directUrl = ProxyEnvironment().GetDirectProxyUrl();
        if (directUrl == null)
            return null;
        ProxyDirectAuto.Write(directUrl.ProxyList);
        return ProxyEnvironment().GetDirectProxySelector(directUrl);
    }

    private static IProxySelector? AutoWpad()
    {
        // Reads the PAC URL from system settings, but only when UsePac is set.
        if (!ProxyEnvironment().UsePac)
            return null;
        var pacUri = ProxyEnvironment().GetPacScriptUrl();
        if (pacUri == null)
            return null;
        ProxyPacAuto.Write(pacUri.ToString());
        return LoadPac(pacUri);
    }

    private static IProxySelector? AutoIndirect()
    {
        // Reads the WPAD script URL, but only when UseWpad is set; this is the first source Auto
        // tries.
        if (!ProxyEnvironment().UseWpad)
            return null;
        var wpadUrl = ProxyEnvironment().GetWpadScriptUrl();
        if (wpadUrl == null)
            return null;
        ProxyWpadAuto.Write(wpadUrl.ToString());
        return LoadPac(wpadUrl);
    }

    private static Uri? GetProxy(IProxySelector? proxySelector, string host, int port, string? prefix)
    {
        if (proxySelector is null)
            return null;

        var uri = new Uri($"{prefix ?? "none"}://{host}:{port}");
        var proxyUri = proxySelector.GetProxyForUrl(uri);
        // A selector that returns the probe URI unchanged means a direct connection, which is
        // mapped to null here.
        return proxyUri == uri ? null : proxyUri;
    }

    private static Socket? ConnectSocket(IProxySelector proxySelector, EndPoint endPoint)
    {
        var host = endPoint.GetHost();
        var port = endPoint.GetPort();
        Uri? uri = GetProxy(proxySelector, host, port, null);
        if (uri is null)
            return null;
        // The proxy URI's scheme, compared without case, picks the provider. Credentials come from
        // the proxy URI. If no provider matches, null is returned and Connect dials directly.
        var proxy = ProxyConnectionProviderDescriptors().SingleOrDefault(pcp => pcp.ProxySchema.NoCaseEquals(uri.Scheme));
        return proxy?.ConnectSocket(uri.Host, uri.GetSafePort(), host, port, uri.GetCredential());
    }

    private static Tuple<EndPoint, NetworkCredential?>? GetProxy(IProxySelector proxySelector, EndPoint endPoint)
    {
        var host = endPoint.GetHost();
        var port = endPoint.GetPort();
        // Asks with the http scheme and returns the proxy's end point plus credentials from its
        // URI, or null for a direct request.
        Uri? proxy = GetProxy(proxySelector, host, port, Uri.UriSchemeHttp);
        return proxy is null ? null : Tuple.Create(EndPointUtility.CreateEndPoint(proxy.Host, proxy.Port), proxy.GetCredential());
    }
}
