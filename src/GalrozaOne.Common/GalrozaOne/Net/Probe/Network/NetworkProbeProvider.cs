/*
 * Probes connectivity at three depths: whether any interface holds an IPv4 or IPv6 unicast
 * address, whether any address falls in a valid range, and whether an HTTP GET to a URL succeeds,
 * optionally through a proxy. The probes share no state apart from a read-only flag. When that
 * flag is set, the network and reachability checks report success without probing. Every probe
 * turns exceptions into false instead of throwing.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using GalrozaOne.Http;
using GalrozaOne.Log;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Net.Utility;
using HttpClient = GalrozaOne.Http.HttpClient;

// ReSharper disable UseNameofExpression

namespace GalrozaOne.Net.Probe.Network;

public class NetworkProbeProvider : INetworkProbeProvider
{
    private readonly bool _failNetworkNotAvailable = false;

    public bool HasIPStack()
    {
        try
        {
            // Flattens each interface's unicast addresses and keeps only IPv4 and IPv6 ones;
            // addresses of other families are ignored.
            var ipAddresses = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(i => i.GetIPProperties().UnicastAddresses, (i, a) => new { Interface = i, Address = a })
                .Where(a => a.Address.Address.AddressFamily == AddressFamily.InterNetwork ||
                            a.Address.Address.AddressFamily == AddressFamily.InterNetworkV6)
                .Select(a => a.Address.Address)
                .ToArray();

            if (ipAddresses.Length == 0)
                return false;

            foreach (var ip in ipAddresses)
                Log9.WriteDebug($"IP stack has address {ip.ToDisplayString()}");

            return true;
        }
        catch
        {
        }

        // Reached only when enumerating interfaces throws, which counts as having no IP stack.
        return false;
    }

    public bool HasNetwork()
    {
        if (_failNetworkNotAvailable)
            return true;

        try
        {
            // True as soon as one address has a range other than NotValid, since Any stops at the
            // first match.
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(i => i.GetIPProperties().UnicastAddresses, (i, a) => new { Interface = i, Address = a })
                .Where(a => a.Address.Address.GetAddressRange() != IPAddressRange.NotValid)
                .Select(a => a.Address.Address)
                .Any();
        }
        catch
        {
            return false;
        }
    }

    internal bool CheckUrlReachable(Uri url, ProxyConfiguration? proxyConfiguration)
    {
        if (_failNetworkNotAvailable)
            return true;
        return HasInternet(url, proxyConfiguration);
    }

    public static bool HasInternet(Uri url, ProxyConfiguration? proxyConfiguration)
    {
        try
        {
            using var httpClient = new HttpClient(
                new HttpClientParameters
                {
                    NameResolution = DnsEx.GetHostAddresses,
                    HttpProxy = proxyConfiguration?.HttpProxy,
                    ConnectProxy = proxyConfiguration?.ConnectProxy
                });
            using var request = new HttpRequest(url, HttpRequestMethod.Get);
            using var response = httpClient.SendRequest(request);
            // Reachable means a response arrived and its status is not an error; resolution or
            // connection failures throw and end in the catch below.
            return !response.StatusCode.IsError();
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Tries the two URLs in order, and Any stops at the first reachable one, so the second is
    /// requested only when the first fails.
    /// </summary>
    public bool HasInternet(ProxyConfiguration proxyConfiguration)
        => new[] { @"https://internet.com", @"https://google.com" }.Any(s => CheckUrlReachable(new Uri(s), proxyConfiguration));
}
