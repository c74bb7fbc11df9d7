/*
 * Holds one host lookup result: addresses, host name, aliases and domain name. The address and
 * alias sequences pass through List() once at construction, and each getter returns the stored
 * value without further work.
 */
using System.Collections.Generic;
using System.Net;
using GalrozaOne.Utility;

internal sealed class HostRecord(IEnumerable<IPAddress> addresses, string hostName, IEnumerable<string> aliases, string domainName) : IHostInfo
{
    private readonly IReadOnlyList<IPAddress> _addresses = addresses.List();
    private readonly string _hostName = hostName;
    private readonly IReadOnlyList<string> _aliases = aliases.List();
    private readonly string _domainName = domainName;

    public IReadOnlyList<IPAddress> GetAddresses() => _addresses;

    public string GetHostName() => _hostName;

    public IReadOnlyList<string> GetAliases() => _aliases;

    public string GetDomainName() => _domainName;
}
