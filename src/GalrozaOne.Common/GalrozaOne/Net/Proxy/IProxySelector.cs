using System;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.Net.Proxy;

/// <summary>
///     Select a proxy for a webrequest
/// </summary>
[PlatformImplementation]
public interface IProxySelector : IDisposable
{
    /// <summary>
    ///     Gets the proxy for URL.
    /// </summary>
    /// <param name="url">The URL.</param>
    /// <returns>Proxy, or <c>null</c> if current parameters are to be used.</returns>
    Uri? GetProxyForUrl(Uri url);
}
