using System;
using System.Diagnostics.CodeAnalysis;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Utility;

/// <summary>
/// Extensions for <see cref="IPAddressRange"/>
/// </summary>
public static class IPAddressRangeExtensions
{
    /// <summary>
    /// Returns true if an IP match a listener range.
    /// </summary>
    /// <param name="ipRange">The ip range.</param>
    /// <param name="listenerRange">The listener range.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    [SuppressMessage("ReSharper", "SwitchStatementHandlesSomeKnownEnumValuesWithDefault")]
    public static bool Match(this IPAddressRange ipRange, IPListenerRange listenerRange)
    {
        // Each address class needs its own flag in the listener scope; a scope with only Intranet
        // rejects Loopback, and any other enum value throws rather than returning false.
        return ipRange switch
        {
            IPAddressRange.Loopback => listenerRange.HasAny(IPListenerRange.Loopback),
            IPAddressRange.Intranet => listenerRange.HasAny(IPListenerRange.Intranet),
            IPAddressRange.Internet => listenerRange.HasAny(IPListenerRange.Internet),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
