using System.Diagnostics;
using GalrozaOne.Utility;

namespace GalrozaOne.IO;

/// <summary>
/// Host/port, will produce URI
/// </summary>
[DebuggerDisplay("{Host}:{Port}({Transport})")]
public class HostPortTransport : PortTransport
{
    private readonly string _host;

    /// <summary>
    /// Initializes a new instance of the <see cref="HostPortTransport"/> class.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <param name="port">The port.</param>
    /// <param name="transport">The transport.</param>
    public HostPortTransport(string host, int port, TransportSecurity transport) : base(port, transport)
    {
        _host = host;
    }

    /// <summary>
    /// Gets the host.
    /// </summary>
    /// <value>
    /// The host.
    /// </value>
    public string Host => _host;

    /// <summary>
    /// Gets the URI.
    /// </summary>
    /// <value>
    /// The URI.
    /// </value>
    public Uri Uri
    {
        get
        {
            // The scheme comes from the base class; a Port of -1 makes UriBuilder use the scheme's
            // default port.
            var uriBuilder = new UriBuilder();
            uriBuilder.Host = Host;
            uriBuilder.Port = Port;
            uriBuilder.Scheme = Scheme;
            return uriBuilder.Uri;
        }
    }

    private static TransportSecurity TransportSecurityFromScheme(string scheme)
    {
        // Only https maps to TLS; every other scheme, http included, gives None.
        if (scheme.NoCaseEquals(Uri.UriSchemeHttps))
            return TransportSecurity.Tls;
        return TransportSecurity.None;
    }

    /// <summary>
    /// Applies on the specified URI.
    /// </summary>
    /// <param name="uri">The URI.</param>
    public Uri Apply(Uri uri)
    {
        // Only host, port and scheme are replaced; path, query, fragment and user info are kept
        // from the given URI.
        var builder = new UriBuilder(uri);
        builder.Host = Host;
        builder.Port = Port;
        builder.Scheme = Scheme;
        return builder.Uri;
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        if (obj is not HostPortTransport other)
            return false;
        // Host names are compared without regard to case, while port and transport equality is
        // left to the base class.
        return base.Equals(other) && Host.NoCaseEquals(other.Host);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // The base hash is rotated before it is combined with the host hash, so that equal parts
        // do not cancel each other out in the XOR.
        return base.GetHashCode().RotateLeft(3) ^ (Host?.ToUpperInvariant()).GetSafeHashCode();
    }
}
