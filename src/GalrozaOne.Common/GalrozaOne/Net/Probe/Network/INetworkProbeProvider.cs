using System.Net.Http;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Net.Utility;
using GalrozaOne.Threading;

namespace GalrozaOne.Net.Probe.Network;

/// <summary>
///     Provides network and Internet probing
/// </summary>
public interface INetworkProbeProvider
{
    /// <summary>
    ///     Returns true if network is available (currently connected).
    ///     Checks that some network interfaces are up and running.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if network; otherwise, <c>false</c>.
    /// </returns>
    bool HasNetwork();

    /// <summary>
    ///     Returns true if Internet is available.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if Internet is available; otherwise, <c>false</c>
    /// </returns>
    /// <param name="proxyConfiguration">The proxy configuration.</param>
    bool HasInternet(ProxyConfiguration proxyConfiguration);

    /// <summary>
    ///     Implement checking Internet protocol's availability.
    /// </summary>
    bool HasIPStack();
}
