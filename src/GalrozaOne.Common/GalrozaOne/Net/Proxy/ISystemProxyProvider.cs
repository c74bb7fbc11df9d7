using System;
using System.Net.Http;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Utility;

namespace GalrozaOne.Net.Proxy;

/// <summary>
///     Proxy resolver provider
/// </summary>
[PlatformImplementation]
public interface ISystemProxyProvider
{
    /// <summary>
    ///     Gets a value indicating whether we should use WPAD.
    ///     If <c>false</c>, <see cref="GetWpadScriptUrl" /> should
    ///     already return <c>null</c>.
    /// </summary>
    /// <value><c>true</c> if WPAD should be used when automatic; otherwise, <c>false</c>.</value>
    bool UseWpad { get; }

    /// <summary>
    ///     Gets a value indicating whether PAC should be used.
    ///     If <c>false</c>, <see cref="GetPacScriptUrl" /> should
    ///     already return <c>null</c>.
    /// </summary>
    /// <value><c>true</c> if PAC should be used; otherwise, it is WPAD.</value>
    bool UsePac { get; }

    /// <summary>
    /// Gets a value indicating whether proxy definition is valid
    /// </summary>
    bool UseDirectProxy { get; }

    /// <summary>
    ///     Gets the URL where WPAD script is located.
    /// </summary>
    /// <returns></returns>
    Uri? GetWpadScriptUrl();

    /// <summary>
    ///     Gets the URL where PAC script is located.
    /// </summary>
    /// <returns></returns>
    Uri? GetPacScriptUrl();

    /// <summary>
    /// Gets the direct proxy URL.
    /// </summary>
    DirectProxyDefinition? GetDirectProxyUrl();

    /// <summary>
    ///     Loads the PAC.
    /// </summary>
    /// <param name="scriptUrl">The script URL.</param>
    /// <returns></returns>
    IProxySelector LoadPacScript(Uri scriptUrl);

    /// <summary>
    /// Gets the direct proxy selector.
    /// </summary>
    /// <param name="proxyDefinition">The proxy definition.</param>
    /// <returns></returns>
    IProxySelector GetDirectProxySelector(DirectProxyDefinition proxyDefinition);
}
