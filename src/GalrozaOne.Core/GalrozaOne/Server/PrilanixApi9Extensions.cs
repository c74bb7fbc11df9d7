using System.Net;
using GalrozaOne.Log;
using GalrozaOne.Net.Utility;
using GalrozaOne.Reflection;
// ReSharper disable ThreadStaticAccessor

namespace GalrozaOne.Server;

/// <summary>
/// Extensions for <see cref="IPrilanixApi9"/>
/// </summary>
public static class PrilanixApi9Extensions
{
    /// <summary>
    /// Gets the client ip address.
    /// </summary>
    /// <param name="securityPrilanixApi">The security prilanix API.</param>
    /// <returns></returns>
    public static IPAddress? GetClientIPAddress(this ISecurityPrilanixApi9 securityPrilanixApi)
        => IPAddress.TryParse(securityPrilanixApi.GetClientAddress(), out var address)
            ? address.AsIPv4v6()
            : null;

    /// <summary>
    /// Gets the API level.
    /// </summary>
    /// <param name="prilanixApi9">The prilanix API9.</param>
    /// <returns></returns>
    public static Version GetApiLevel(this IPrilanixApi9 prilanixApi9) => prilanixApi9.GetApiLevel(out _);
}
