using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using GalrozaOne.Cache;
using GalrozaOne.Events;
using GalrozaOne.Information;
using GalrozaOne.Net.Utility;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Name;

/// <summary>
/// Replacement for DNS, which may be extended by subscribing events
/// </summary>
public static class DnsEx
{
    /// <summary>
    /// Every lookup goes through this one shared resolver, so results are cached across the whole
    /// process.
    /// </summary>
    private static readonly IDnsResolver Resolver = DnsResolverExtensions.WrapResolver(new CachedDnsResolver());
    /// <summary>
    /// Read once at type initialization; a later change of the machine name is not seen by HostName
    /// or IsLocalHost.
    /// </summary>
    private static readonly string hostName = Dns.GetHostName();
    /// <summary>
    /// Case-insensitive so that "HOST" and "host" both match in IsLocalHost.
    /// </summary>
    private static readonly ISet<string> extraHostNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Caches whether an address belongs to this computer for 60 minutes, so interface changes
    /// within that window are not reflected.
    /// </summary>
    private static readonly ICache<IPAddress, bool> isLocalCache = new MemoryCache<IPAddress, bool>(60.Minutes(), true);
    private static bool singleLoopback;

    /// <summary>
    /// Gets the host name.
    /// </summary>
    /// <value>
    /// The host name.
    /// </value>
    public static string HostName => hostName;

    /// <summary>
    /// Occurs when host name is resolving.
    /// Handlers may set the addresses, which then replace the default resolution.
    /// </summary>
    public static event EventHandler<DnsResolvingEventArgs>? Resolving;

    /// <summary>
    /// Sets the extra host names.
    /// Extra host names are considered local (IsLocalHost)
    /// </summary>
    /// <param name="hostNames">The host names.</param>
    public static void SetExtraHostNames(IEnumerable<string?> hostNames)
    {
        // Locked because IsLocalHost reads the set from other threads.
        lock (extraHostNames)
            extraHostNames.SetRange(hostNames);
    }

    /// <summary>
    /// Gets the host addresses.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <returns></returns>
    private static IPAddress[] GetHostAddresses(string hostNameOrAddress, Func<IPAddress[]> resolve)
    {
        // Handlers run before any real resolution; if none sets Addresses, the fallback resolver
        // is called, so a handler can both override and short-circuit the lookup.
        DnsResolvingEventArgs dnsResolvingEventArgs = new(hostNameOrAddress);
        Resolving.Raise(null, dnsResolvingEventArgs);
        // An empty array set by a handler still wins over resolution; only null falls through.
        return dnsResolvingEventArgs.Addresses ?? resolve();
    }

    /// <summary>
    /// Gets the host addresses. May raise an exception if failed.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <returns></returns>
    public static IPAddress[] GetHostAddresses(string hostNameOrAddress) => GetHostAddresses(hostNameOrAddress, () => Resolver.GetHostAddresses(hostNameOrAddress));

    /// <summary>
    /// Gets the host addresses. May raise an exception if failed.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns></returns>
    public static IPAddress[] GetHostAddresses(string hostNameOrAddress, TimeSpan timeout) => GetHostAddresses(hostNameOrAddress, () => Resolver.GetHostAddresses(hostNameOrAddress, timeout));

    /// <summary>
    /// Gets the IP addresses without raising exceptions.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns></returns>
    public static IPAddress[]? TryGetHostAddresses(string hostNameOrAddress, TimeSpan timeout) => GetHostAddresses(hostNameOrAddress, () => Resolver.TryGetHostAddresses(hostNameOrAddress, timeout));

    /// <summary>
    /// Gets the name of the host!
    /// </summary>
    /// <param name="ipAddress">The ip address.</param>
    /// <returns></returns>
    public static string? GetHostName(IPAddress ipAddress)
    {
        // Reverse lookup through the system resolver, bypassing the Resolving event and the cache.
        IPHostEntry hostEntry = Dns.GetHostEntry(ipAddress);
        return GetHostName(ipAddress, hostEntry);
    }

    private static string GetHostName(IPAddress ipAddress, IPHostEntry hostEntry)
    {
        string? localHostName = hostEntry.HostName;
        NetworkInterface? iface = IPAddressUtility.FindInterface(ipAddress);
        // The interface's DNS suffix is tried first, then the machine's domain; if neither
        // matches, the full name is returned. For "pc.corp.lan" with suffix "corp.lan", the result
        // is "pc".
        return RemoveSuffix(localHostName, iface?.GetIPProperties().DnsSuffix)
               ?? RemoveSuffix(localHostName, IPGlobalProperties.GetIPGlobalProperties().DomainName)
               ?? localHostName;
    }

    private static string? RemoveSuffix(string hostName, string? suffix)
    {
        if (suffix is null)
            return null;
        // The dot is required so that "xcorp.lan" is not shortened by the suffix "corp.lan". The
        // comparison is culture-sensitive and case-sensitive.
        if (!hostName.EndsWith("." + suffix))
            return null;
        return hostName.Substring(0, hostName.Length - suffix.Length - 1);
    }

    /// <summary>
    /// Determines whether host is localhost.
    /// </summary>
    /// <param name="host">The host.</param>
    public static bool IsLoopback(string? host)
    {
        // A missing host is treated as this computer.
        if (host.IsNullOrEmpty())
            return true;
        // Literal shortcuts avoid parsing; "~" is accepted as an alias for the local host.
        if (host == "~" || host.NoCaseEquals("localhost") || host == "127.0.0.1" || host == "::1")
            return true;
        if (!IPAddress.TryParse(host, out IPAddress ipAddress))
            return false;
        if (singleLoopback)
            return ipAddress.Equals(IPAddress.Loopback) || ipAddress.Equals(IPAddress.IPv6Loopback);
        return ipAddress.GetAddressRange() == IPAddressRange.Loopback;
    }

    /// <summary>
    /// Determines whether specified name or address identifies this computer.
    /// </summary>
    /// <param name="nameOrAddress">The name or address.</param>
    /// <returns></returns>
    /// <seealso cref="HostName"/>
    /// <seealso cref="System.Net.Dns.GetHostName()"/>
    public static bool IsLocalHost(string nameOrAddress)
    {
        if (IsLoopback(nameOrAddress))
            return true;
        // Matches both the DNS host name and the OS machine name, which may differ.
        if (nameOrAddress.NoCaseEquals(HostName) || nameOrAddress.NoCaseEquals(OSInformation.MachineName))
            return true;
        lock (extraHostNames)
            if (extraHostNames.Contains(nameOrAddress))
                return true;
        // if we know that it is a local address, it is ;-)
        return IPAddress.TryParse(nameOrAddress, out var ipAddress) && isLocalCache.Get(ipAddress, a => IPAddressUtility.GetAddresses().Any(a.Equals));
    }

    /// <summary>
    /// Resolves all the way to IP address, compares all the resolved addresses.
    /// </summary>
    /// <param name="hostA"></param>
    /// <param name="hostB"></param>
    /// <returns>
    /// False if not both names can be resolved
    /// </returns>
    public static bool ResolveSame(string hostA, string hostB)
    {
        // Only SocketException is swallowed; any exception raised by a Resolving handler still
        // propagates.
        try
        {
            var ipAddressesA = GetHostAddresses(hostA);
            var ipAddressesB = GetHostAddresses(hostB);
            // One-directional: true when every IPv4/IPv6 address of hostA appears in hostB, even
            // if hostB has more. If hostA yields no such addresses, the result is true.
            return ipAddressesA.Where(a => a.IsIPv4orIPv6()).All(a => ipAddressesB.Contains(a));
        }
        // catching this is a little harsh, but remember this is just used to check two addresses resolve to the same IP
        catch (SocketException) { }
        return false;
    }

    /// <summary>
    /// Gets the TLD of specified host name.
    /// </summary>
    /// <param name="hostName"></param>
    /// <returns></returns>
    /// <remarks>very limited for now, but allows to substitute foo.bar.local for foo.local</remarks>
    public static string GetTld(this string hostName)
    {
        // Empty segments are dropped, so "foo.bar.local." gives "bar.local". Names with fewer than
        // two parts are returned unchanged, including their dots.
        string[] hostNameParts = hostName.Split('.', StringSplitOptions.RemoveEmptyEntries);
        if (hostNameParts.Length < 2)
            return hostName;
        return string.Join('.', hostNameParts.TakeLast(2));
    }

    /// <summary>
    /// Determines only one loopback will be searched for local addresses (A or AAAA)
    /// </summary>
    public static void SetSingleLoopback()
    {
        singleLoopback = true;
    }
}
