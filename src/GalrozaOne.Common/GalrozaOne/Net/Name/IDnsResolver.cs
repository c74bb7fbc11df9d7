using System;
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Name;

/// <summary>
/// DNS Resolver
/// </summary>
public interface IDnsResolver
{
    /// <summary>
    /// Gets the host addresses. May raise an exception if failed.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <returns></returns>
    IPAddress[] GetHostAddresses(string hostNameOrAddress) => GetHostAddresses(hostNameOrAddress, 20.Seconds());

    /// <summary>
    /// Gets the host addresses. May raise an exception if failed.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns></returns>
    IPAddress[] GetHostAddresses(string hostNameOrAddress, TimeSpan timeout);

    /// <summary>
    /// Gets the IP addresses without raising exceptions.
    /// </summary>
    /// <param name="hostNameOrAddress">The host name or address.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns></returns>
    IPAddress[]? TryGetHostAddresses(string hostNameOrAddress, TimeSpan timeout)
    {
        // Only SocketException becomes null; other failures, such as a timeout reported with
        // another exception type, still propagate.
        try
        {
            return GetHostAddresses(hostNameOrAddress, timeout);
        }
        catch (SocketException)
        {
            return null;
        }
    }
}
