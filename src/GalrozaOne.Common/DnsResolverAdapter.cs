/*
 * Resolves host names by asking a remote connection for their addresses.
 */
using System;
using System.Linq;
using System.Net;

internal sealed class DnsResolverAdapter : DnsResolverBase
{
    private readonly IRemoteConnection connection;

    #region Constructors

    public DnsResolverAdapter(IRemoteConnection connection)
    {
        this.connection = connection;
    }

    #endregion

    /// <summary>
    /// A null address list from the connection becomes an empty array, so callers never receive
    /// null.
    /// </summary>
    protected override IPAddress[] ResolveAddresses(string hostName, TimeSpan timeout)
        => connection.GetAddresses(hostName, timeout)?.ToArray() ?? [];
}
