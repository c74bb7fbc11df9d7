using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GalrozaOne;
using GalrozaOne.Net.Name;
using GalrozaOne.Utility;

/// <summary>
/// DNS search extension methods
/// </summary>
internal static class DnsSearchExtensions
{
    /// <summary>
    /// Gets the host addresses.
    /// </summary>
    /// <param name="requestor">The requestor.</param>
    /// <param name="host">The host.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns></returns>
    public static IEnumerable<IPAddress> GetAddresses(this IRemoteConnection requestor, string host, TimeSpan timeout)
    {
        // The deadline is stored as an absolute UTC instant so every nested lookup shares one
        // budget instead of restarting the timeout.
        var context = new SearchContext { Requestor = requestor, HostName = host, Timeout = GalrozaOne.Time.Now.DateTimeUtc + timeout };
        return GetAddresses(context);
    }

    /// <summary>
    /// Gets the host addresses.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    /// <exception cref="System.TimeoutException"></exception>
    private static IEnumerable<IPAddress> GetAddresses(SearchContext context)
    {
        // Checked before each connect because the search recurses through canonical names, aliases
        // and parents; without it a long chain could run past the deadline.
        context.CheckTimeout();
        var hostInfo = context.Requestor.Connect(context.HostName, context.Timeout);
        // Strategies are tried in order and each returns null when it does not apply, so the first
        // non-null result wins and later strategies are skipped.
        return GetFoundAddresses(hostInfo)
               ?? GetCanonicalNameAddresses(hostInfo, context)
               ?? GetAliasAddresses(hostInfo, context)
               ?? GetParentAddresses(hostInfo, context);
    }

    /// <summary>
    /// Gets the addresses found directly.
    /// </summary>
    /// <param name="hostInfo">The host information.</param>
    /// <returns></returns>
    private static IEnumerable<IPAddress> GetFoundAddresses(IHostInfo hostInfo)
    {
        // found something => done
        return hostInfo.GetAddresses().EmptyAsNull();
    }

    /// <summary>
    /// Follows the returned host name.
    /// </summary>
    /// <param name="hostInfo">The host information.</param>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    private static IEnumerable<IPAddress> GetCanonicalNameAddresses(IHostInfo hostInfo, SearchContext context)
    {
        if (hostInfo.GetHostName() == null
            || string.Equals(hostInfo.GetHostName(), context.HostName, StringComparison.OrdinalIgnoreCase))
            return null;
        // Restarts the whole search on the canonical name, keeping the same requestor, level and
        // deadline.
        return GetAddresses(context with { HostName = hostInfo.GetHostName() });
    }

    /// <summary>
    /// Asks the returned aliases.
    /// </summary>
    /// <param name="hostInfo">The host information.</param>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    private static IEnumerable<IPAddress> GetAliasAddresses(IHostInfo hostInfo, SearchContext context)
    {
        if (hostInfo.GetAliases().Count == 0)
            return null;
        // The temporary requestor built from the aliases' addresses is disposed once the nested
        // search has returned its result.
        using (var requestor = context.Requestor.UseHosts(hostInfo.GetAliases(), context))
            return GetAddresses(context with { Requestor = requestor });
    }

    /// <summary>
    /// Asks the closest parent.
    /// </summary>
    /// <param name="hostInfo">The host information.</param>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    private static IEnumerable<IPAddress> GetParentAddresses(IHostInfo hostInfo, SearchContext context)
    {
        // take closest parent
        var parentHost = DnsEx.GetTld(context.HostName);
        // When the parent equals the host itself there is nothing left to climb, which ends the
        // recursion.
        if (parentHost == context.HostName)
            return null;   // no further parent

        // Without an authority domain name, the parent is asked through the current requestor and
        // only its aliases are followed.
        if (hostInfo.GetDomainName() == null)
            return GetAliasAddresses(context.Requestor.Connect(parentHost, context.Timeout), context);

        // The level only rises, so a context already at start of authority yields null and stops
        // another climb through the same step.
        context = context.WithLevel(SearchLevel.StartOfAuthority);
        if (context is null)
            return null;
        using (var requestor = context.Requestor.UseHosts(hostInfo.GetDomainName().ToSingleton(), context))
            return GetAliasAddresses(requestor.Connect(parentHost, context.Timeout), context);
    }

    /// <summary>
    /// Creates a requestor using the addresses of given hosts (one per address family).
    /// </summary>
    /// <param name="requestor">The requestor.</param>
    /// <param name="hostNames">The host names.</param>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    private static IRemoteConnection UseHosts(this IRemoteConnection requestor, IEnumerable<string> hostNames, SearchContext context)
    {
        // Each host name is resolved with the shared deadline; only the first address of each
        // address family is kept, so at most one IPv4 and one IPv6 address are used.
        var addresses = hostNames.SelectMany(hostName => GetAddresses(context with { HostName = hostName }))
            .GroupBy(address => address.AddressFamily)
            .Select(group => group.First())
            .ToArray();
        return requestor.UseAddresses(addresses);
    }

    /// <summary>
    /// Search context
    /// </summary>
    private sealed record SearchContext
    {
        public SearchLevel Level { get; init; }
        public DateTime Timeout { get; init; }
        public string HostName { get; init; }
        public IRemoteConnection Requestor { get; init; }

        public SearchContext()
        {
            // A context built after the deadline throws at once; the default Timeout of
            // DateTime.MinValue disables the check.
            CheckTimeout();
        }

        /// <summary>
        /// Throws if the timeout is reached.
        /// </summary>
        /// <exception cref="System.TimeoutException"></exception>
        public void CheckTimeout()
        {
            // MinValue means no deadline, so an unset Timeout never throws.
            if (Timeout > DateTime.MinValue && GalrozaOne.Time.Now.DateTimeUtc > Timeout)
                throw new TimeoutException();
        }

        /// <summary>
        /// Returns a context at the given level, or null if this level is already reached.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public SearchContext WithLevel(SearchLevel level)
        {
            // Relies on the numeric order of SearchLevel; a lower or equal requested level returns
            // null.
            if (Level < level)
                return this with { Level = level };
            return null;
        }
    }

    /// <summary>
    /// Search level
    /// </summary>
    private enum SearchLevel
    {
        /// <summary>
        /// Values must stay ascending because WithLevel compares them with less-than.
        /// </summary>
        Default = 0,
        NameServers = 1,
        StartOfAuthority = 2,
    }
}
