/*
 * Internal host description returning its addresses, host name, aliases and domain name.
 */
using System.Net;

internal interface IHostInfo
{
    IReadOnlyList<IPAddress> GetAddresses();

    string GetHostName();

    IReadOnlyList<string> GetAliases();

    string GetDomainName();
}
