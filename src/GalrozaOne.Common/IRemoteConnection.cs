/*
 * Internal connection contract: Connect takes a host name and deadline and returns host
 * information, and UseAddresses returns a connection for given addresses.
 */
using System.Net;

internal interface IRemoteConnection : IDisposable
{
    IHostInfo Connect(string hostName, DateTime deadline);

    IRemoteConnection UseAddresses(IEnumerable<IPAddress> addresses);
}
