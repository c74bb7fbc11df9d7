/*
 * Resolves host names through a query callback and stores each successful answer in a static cache
 * shared by all instances, so a later failed query for the same host can fall back to the last
 * good addresses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Utility;

sealed partial class CachedDnsResolver : DnsResolverBase
{
    private static readonly IDictionary<string, IPAddress[]> Cache = new ConcurrentDictionary<string, IPAddress[]>();

    protected override IPAddress[] ResolveAddresses(string host, TimeSpan timeout)
        => GetHostAddresses(host, h => QueryAddresses(h, timeout));

    private static IPAddress[] GetHostAddresses(string host, Func<string, IPAddress[]> callback)
    {
        // A host matching localhost is answered directly, IPv4 loopback first, without querying or
        // caching.
        if (host.NoCaseEquals("localhost"))
        {
            return new[] { IPAddress.Loopback, IPAddress.IPv6Loopback };
        }

        try
        {
            var addresses = callback(host);
            // Overwrites any earlier entry, so the cache always holds the latest successful
            // answer.
            Cache[host] = addresses;
            return addresses;
        }
        catch (SocketException e)
        {
            if (Cache.TryGetValue(host, out var cached))
                return cached;

            // With no cached fallback, the original exception is rethrown, tagged with the host.
            e.Data["requested host"] = host;
            throw;
        }
    }
}
