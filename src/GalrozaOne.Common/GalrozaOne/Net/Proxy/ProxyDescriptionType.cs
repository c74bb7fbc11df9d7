using System;

namespace GalrozaOne.Net.Proxy;

/// <summary>
/// Type of a proxy definition
/// </summary>
public enum ProxyDescriptionType
{
    /// <summary>
    /// No proxy defined - use <see cref="ProxyConfiguration.ProxyUrl"/>.
    /// </summary>
    None,
    /// <summary>
    /// Automatic.
    /// </summary>
    Auto,
    /// <summary>
    /// WPAD, with actual URL in <see cref="ProxyConfiguration.ProxyUrl"/>.
    /// </summary>
    Wpad,
    /// <summary>
    /// Custom, with actual proxy in <see cref="ProxyConfiguration.ProxyUrl"/>.
    /// </summary>
    Custom,
    /// <summary>
    /// PAC (proxy auto-config), with actial URL in <see cref="ProxyConfiguration.ProxyUrl"/>.
    /// </summary>
    Pac,
}
