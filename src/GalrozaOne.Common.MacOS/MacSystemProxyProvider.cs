using System;
using System.Collections.Generic;
using GalrozaOne.IO.Process;
using GalrozaOne.Log;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Utility;
using JetBrains.Annotations;

/// <summary>
/// Gets proxy settings from the operating system.
/// </summary>
[UsedImplicitly]
sealed class MacSystemProxyProvider : ISystemProxyProvider
{
    private bool _httpProxyLoaded;
    private Uri _httpProxyUrl;
    private bool _httpsProxyLoaded;
    private Uri _httpsProxyUrl;

    /// <summary>
    /// Wpad resolution is not handled on macOS
    /// </summary>
    bool ISystemProxyProvider.UseWpad => false;

    /// <summary>
    /// PAC resolution is not handled on macOS
    /// </summary>
    bool ISystemProxyProvider.UsePac => false;

    /// <summary>
    /// A direct proxy is used when an HTTP proxy is set
    /// </summary>
    bool ISystemProxyProvider.UseDirectProxy => GetHttpProxyUrl() != null;

    /// <summary>
    /// Gets the Wpad script URL.
    /// WPAD is not handled on this system.
    /// See https://en.wikipedia.org/wiki/Web_Proxy_Auto-Discovery_Protocol for more information.
    /// If WPAD is handled on this system, return the corresponding URL.
    /// </summary>
    /// <returns>
    /// Url of PAC file, or null
    /// </returns>
    [CanBeNull]
    Uri ISystemProxyProvider.GetWpadScriptUrl()
    {
        // WPAD is not handled on this system
        return default;
    }

    /// <summary>
    /// Gets the proxy auto-configuration script URL.
    /// PAC are not handled on this system and converted into actual proxies.
    /// See https://en.wikipedia.org/wiki/Proxy_auto-config for more information.
    /// If PAC is handled on this system, return the corresponding URL.
    /// </summary>
    /// <returns>
    /// Url of PAC file, or null
    /// </returns>
    [CanBeNull]
    Uri ISystemProxyProvider.GetPacScriptUrl()
    {
        // PAC is not handled on this system
        return default;
    }

    /// <summary>
    /// Gets a proxy configuration.
    /// </summary>
    /// <returns>
    /// Proxy selector, or null
    /// </returns>
    [CanBeNull]
    DirectProxyDefinition ISystemProxyProvider.GetDirectProxyUrl()
    {
        var tokens = new List<string>();

        if (GetHttpProxyUrl() != null)
            tokens.Add($"http={GetHttpProxyUrl()}");
        if (GetHttpsProxyUrl() != null)
            tokens.Add($"https={GetHttpsProxyUrl()}");

        return new(string.Join(";", tokens), default);
    }

    /// <summary>
    /// Loads a PAC script from specified URL
    /// </summary>
    /// <returns>
    /// A PAC object
    /// </returns>
    IProxySelector ISystemProxyProvider.LoadPacScript(Uri uri)
    {
        // not defined on this platform
        return default;
    }

    /// <summary>
    /// Gets a direct proxy selector to a direct proxy configuration.
    /// </summary>
    /// <param name="proxy">The proxy.</param>
    /// <returns>PAC selector for specified direct proxy</returns>
    IProxySelector ISystemProxyProvider.GetDirectProxySelector(DirectProxyDefinition proxy)
    {
        return new DirectProxySelector(proxy.ProxyList, proxy.BypassList);
    }

    /// <summary>
    /// Gets the HTTP proxy.
    /// </summary>
    /// <returns>HTTP proxy, or <c>null</c></returns>
    [CanBeNull]
    Uri GetHttpProxyUrl()
    {
        if (!_httpProxyLoaded)
        {
            _httpProxyUrl = Current("http");
            _httpProxyLoaded = true;
        }

        return _httpProxyUrl;
    }

    /// <summary>
    /// Gets the HTTPS proxy.
    /// </summary>
    /// <returns>HTTPS proxy, or <c>null</c></returns>
    [CanBeNull]
    Uri GetHttpsProxyUrl()
    {
        if (!_httpsProxyLoaded)
        {
            _httpsProxyUrl = Current("");
            _httpsProxyLoaded = true;
        }

        return _httpsProxyUrl;
    }

    /// <summary>
    /// Gets the current proxy.
    /// </summary>
    /// <param name="httpType">Type of the HTTP.</param>
    /// <returns>URI of proxy, or null</returns>
    static Uri Current(string httpType)
    {
        var scutilOutput = ProcessUtility.Run("scutil", (GalrozaOne.Diagnostic.Arguments.CommandLineArguments)" --proxy")
            .Item2;

        if (scutilOutput == null || !scutilOutput.Contains("Proxy"))
            return null;
            
        List<string> pieces = new(scutilOutput.Split("\n", StringSplitOptions.RemoveEmptyEntries));

        return httpType.Equals("http")
            ? FindProxyUri(pieces, "HTTPProxy :", "http")
            : FindProxyUri(pieces, "HTTPSProxy :", "https");
    }

    /// <summary>
    /// Finds the proxy URI.
    /// </summary>
    /// <param name="pieces">The pieces.</param>
    /// <param name="proxyType">Type of the proxy.</param>
    /// <param name="protocol">The protocol.</param>
    /// <returns>URI of proxy of requested type</returns>
    static Uri FindProxyUri(List<string> pieces, string proxyType, string protocol)
    {
        var finding = pieces.Find(s => s.Contains(proxyType));

        if (finding == null)
            return null;
            
        var proxyAndPort = finding[(finding.IndexOf(proxyType, StringComparison.Ordinal) + proxyType.Length + 1)..];
        // scutil gives the port on a line of its own ("HTTPPort : 3128" beside "HTTPProxy : host")
        var portType = proxyType.Replace("Proxy", "Port");
        var portFinding = pieces.Find(s => s.Contains(portType));
        if (portFinding != null)
            proxyAndPort += ":" + portFinding[(portFinding.IndexOf(portType, StringComparison.Ordinal) + portType.Length + 1)..];
        return new($"{protocol}://{proxyAndPort}");
    }
}
