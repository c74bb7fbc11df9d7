using GalrozaOne.Net.Name;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// DNS resolver wrapper, used to discriminate some bogus results (e.g. Orange captive portal)
/// </summary>
/// <seealso cref="GalrozaOne.Net.Name.IDnsResolver" />
internal sealed class FilteringDnsResolver : IDnsResolver
{
    /// <summary>
    /// The resolver instance
    /// </summary>
    private readonly IDnsResolver _resolver;

    /// <summary>
    /// Host addresses that match with bogus resolution
    /// </summary>
    private System.Net.IPAddress[] _bogusHostAddresses;

    /// <summary>
    /// Initializes a new instance of the <see cref="FilteringDnsResolver"/> class.
    /// </summary>
    /// <param name="resolver">The resolver.</param>
    public FilteringDnsResolver(IDnsResolver resolver)
    {
        _resolver = resolver;
    }

    /// <summary>
    /// Gets the bogus local host addresses: the addresses that match bogus resolution
    /// </summary>
    /// <returns></returns>
    private ICollection<System.Net.IPAddress> GetBogusHostAddresses()
    {
        // The probe runs once per instance; the empty array is set first so a failed probe is
        // cached and never retried.
        if (_bogusHostAddresses == null)
        {
            _bogusHostAddresses = Array.Empty<System.Net.IPAddress>();
            try
            {
                // The name is not expected to resolve, so any address returned here is treated as
                // a bogus answer and later removed from every result.
                _bogusHostAddresses = _resolver.GetHostAddresses("non.est.example", TimeSpan.FromSeconds(2));
            }
            catch
            {
                // nothing, we are bogus (or didn't find antything, which is bad enough)
            }
        }

        // An empty set means nothing is filtered.
        return _bogusHostAddresses;
    }

    /// <summary>
    /// Filters the answer for bogus results
    /// </summary>
    /// <param name="addresses">The addresses.</param>
    /// <returns></returns>
    protected System.Net.IPAddress[] FilterAddresses(IEnumerable<System.Net.IPAddress> addresses) =>
        addresses?.Where(IsLegitAddress).ToArray();

    /// <summary>
    /// Returns the Internet Protocol (IP) addresses for the specified host.
    /// </summary>
    /// <param name="hostNameOrAddress">A host name or an IP address in string form.</param>
    /// <returns>
    /// An array of type <see cref="T:System.Net.IPAddress" /> that holds the IP addresses for the host that is specified by the <paramref name="hostNameOrAddress" />
    /// parameter.
    /// </returns>
    public System.Net.IPAddress[] GetHostAddresses(string hostNameOrAddress) =>
        FilterAddresses(_resolver.GetHostAddresses(hostNameOrAddress));

    /// <summary>
    /// Gets the host addresses.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns></returns>
    public System.Net.IPAddress[] GetHostAddresses(string hostNameOrAddress, TimeSpan timeout) =>
        FilterAddresses(_resolver.GetHostAddresses(hostNameOrAddress, timeout));

    /// <summary>
    /// Tries the get host addresses.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns>
    /// The result
    /// </returns>
    public System.Net.IPAddress[] TryGetHostAddresses(string hostNameOrAddress, TimeSpan timeout) =>
        FilterAddresses(_resolver.TryGetHostAddresses(hostNameOrAddress, timeout));

    /// <summary>
    /// Determines whether the specified local address is an actual address or bogus (localhost) answer.
    /// </summary>
    /// <param name="address">The address.</param>
    /// <returns>
    ///   <c>true</c> if [is legit local address] [the specified address]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsLegitAddress(System.Net.IPAddress address) =>
        !GetBogusHostAddresses().Contains(address);
}
