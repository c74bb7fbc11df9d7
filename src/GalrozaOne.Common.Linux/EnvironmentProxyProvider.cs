/*
 * Reads the http_proxy environment variable once and offers it as a direct proxy, while WPAD and
 * PAC are reported as unused and their script and selector methods return null. GetProxyUri caches
 * the parsed URI in _proxyUri and marks _checked, so later changes to the variable are not seen.
 * Callers should check UseDirectProxy before calling GetDirectProxyUrl, which reads the cached
 * URI.
 */
using System;
using System.Linq;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Utility;

/// <summary>
/// Gets proxy settings from environment
/// </summary>
[JetBrains.Annotations.UsedImplicitly]
internal sealed class EnvironmentProxyProvider : ISystemProxyProvider
{
    /// <summary>
    /// Whether the environment was checked
    /// </summary>
    private bool _checked;

    /// <summary>
    /// The proxy URI
    /// </summary>
    private Uri _proxyUri;

    /// <summary>
    /// Gets the proxy URI.
    /// </summary>
    /// <returns></returns>
    private Uri GetProxyUri()
    {
        // Only the first call reads the environment, and later calls return the cached value.
        if (!_checked)
        {
            // If Uri cannot parse the value, the exception is swallowed and _proxyUri stays null,
            // so no direct proxy is reported.
            try
            {
                // ReSharper disable once StringLiteralTypo
                var proxyUrl = Environment.GetEnvironmentVariable("http_proxy"); // linux
                if (!proxyUrl.IsNullOrEmpty())
                    _proxyUri = new Uri(proxyUrl);
            }
            catch
            {
                // ignored
            }
            // This is set outside the try, so a failed parse is also remembered and not retried.
            _checked = true;
        }
        return _proxyUri;
    }

    bool ISystemProxyProvider.UseWpad => false;

    bool ISystemProxyProvider.UsePac => false;

    bool ISystemProxyProvider.UseDirectProxy => GetProxyUri() != null;

    Uri ISystemProxyProvider.GetWpadScriptUrl()
    {
        return null;
    }

    Uri ISystemProxyProvider.GetPacScriptUrl()
    {
        return null;
    }

    DirectProxyDefinition ISystemProxyProvider.GetDirectProxyUrl()
    {
        // This requires UseDirectProxy to be true, and it passes a null bypass list.
        return new DirectProxyDefinition(GetProxyUri().ToString(), null);
    }

    IProxySelector ISystemProxyProvider.LoadPacScript(Uri pacScriptUri)
    {
        return null;
    }

    IProxySelector ISystemProxyProvider.GetDirectProxySelector(DirectProxyDefinition directProxyDefinition)
    {
        return new DirectProxySelector(directProxyDefinition.ProxyList, directProxyDefinition.BypassList);
    }
}
