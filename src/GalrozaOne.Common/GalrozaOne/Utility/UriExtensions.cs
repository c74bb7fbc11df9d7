using System.Net;
using GalrozaOne.Net.Utility;

namespace GalrozaOne.Utility;

/// <summary>
/// Extensions for <see cref="Uri"/>
/// </summary>
public static class UriExtensions
{
    /// <summary>
    /// Changes the scheme.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="scheme">The scheme.</param>
    /// <returns>New URI, with scheme</returns>
    public static Uri WithScheme(this Uri uri, string scheme)
    {
        var uriBuilder = new UriBuilder(uri);
        uriBuilder.Scheme = scheme;
        return uriBuilder.Uri;
    }

    /// <summary>
    /// Changes the port.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="port">The port.</param>
    /// <returns>Uri with wanted port</returns>
    public static Uri WithPort(this Uri uri, int port)
    {
        var uriBuilder = new UriBuilder(uri);
        uriBuilder.Port = port;
        return uriBuilder.Uri;
    }

    /// <summary>
    /// Splits host and port, with userinfo
    /// </summary>
    /// <param name="fullHost">The full host.</param>
    /// <returns>Host, port and userinfo</returns>
    public static (string Host, int? Port, string UserInfo) SplitHostPortUserInfo(this string fullHost)
    {
        // Only the part before '@' is user info; with no '@' the whole text arrives first and
        // hostPort is null.
        var (userInfo, hostPort) = fullHost.SplitHalf('@');
        // With no '@' the whole text is host and port, and user info comes back null.
        var (host, port) = (hostPort ?? userInfo).SplitHostPort();
        return (host, port, hostPort == null ? null : userInfo);
    }

    /// <summary>
    /// Splits IPv6.
    /// </summary>
    /// <param name="fullHost">The full host.</param>
    /// <returns>Host and port</returns>
    public static (string Host, int? Port) SplitHostPort(this string? fullHost)
    {
        // A null host gives a null host and port, with no exception.
        if (fullHost == null)
            return (null, null);

        // check full host is IPv6 (otherwise port will be split oddly)
        if (IPAddress.TryParse(fullHost, out var ipAddress) && ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
        {
            // A bare IPv6 address holds colons, so it is kept whole and no port is split off.
            return (fullHost, null);
        }

        var colonIndex = fullHost.LastIndexOf(':');
        var bracketIndex = fullHost.LastIndexOf(']');
        // A colon after the last ']' separates a port, as in "[::1]:80"; a colon inside brackets
        // never does.
        if (colonIndex > bracketIndex)
        {
            // A suffix that is not an int leaves the text untouched, with no port.
            if (int.TryParse(fullHost.Substring(colonIndex + 1), out var port))
                return (fullHost.Substring(0, colonIndex), port);
        }

        return (fullHost, null);
    }

    /// <summary>
    /// Joins host and port, with brackets if necessary
    /// </summary>
    /// <param name="host">The host.</param>
    /// <param name="port">The port.</param>
    /// <returns>Join <paramref name="host"/> and <paramref name="port"/>, with brackets if necessary</returns>
    public static string JoinHostPort(string host, int? port)
    {
        // remove "127.0.0.1" or "::1"
        if (Net.Name.DnsEx.IsLoopback(host))
            host = "localhost";
        
        // add brackets if necessary
        if (host.Contains(":") && !host.StartsWith("["))
            host = "[" + host + "]";
        // Host is bracketed before the port is added, so "::1" style hosts still parse back
        // through SplitHostPort.
        if (port != null)
            host = $"{host}:{port}";
        return host;
    }
    
    /// <summary>
    /// Gets the host port.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <returns>Joint host and port, like used in HTTP Host header</returns>
    public static string GetHostPort(this Uri uri) => JoinHostPort(uri.Host, uri.GetPort());

    /// <summary>
    /// Gets the port: the one written in the URI, else the default port of its scheme; null when there is neither.
    /// </summary>
    /// <param name="uri">The URI.</param>
    public static int? GetPort(this Uri uri) => uri.Port == -1 ? null : uri.Port;

    /// <summary>
    /// Gets the port to connect to: the one written in the URI, else the default port of its scheme.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <exception cref="UriFormatException">The URI has no port and its scheme has no default port</exception>
    public static int GetSafePort(this Uri uri) => uri.GetPort() ?? throw new UriFormatException($"No port in '{uri}'");
}
