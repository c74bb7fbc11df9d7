using System.Diagnostics.CodeAnalysis;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// Parameters for PrilanixClient
/// </summary>
public record PrilanixClientParameters
{
    /// <summary>
    /// The default
    /// </summary>
    public static readonly PrilanixClientParameters Default = new();

    /// <summary>
    /// Gets the proxy configuration.
    /// </summary>
    /// <value>
    /// The proxy configuration.
    /// </value>
    public ProxyConfiguration? ProxyConfiguration { get; init; }

    /// <summary>
    /// Gets a value indicating whether an invalid certificate will be accepted.
    /// </summary>
    /// <value>
    /// <c>true</c> if [allow invalid certificate]; otherwise, <c>false</c>.
    /// </value>
    public bool AllowInvalidCertificate { get; init; } = false;

    /// <summary>
    /// Gets the connect timeout.
    /// </summary>
    /// <value>
    /// The connect timeout.
    /// </value>
    public TimeSpan ConnectTimeout { get; init; } = 2.Seconds();

    /// <summary>
    /// Gets the retry timeout.
    /// </summary>
    /// <value>
    /// The re connect timeout.
    /// </value>
    public TimeSpan RetryTimeout { get; init; } = 24.Hours();

    /// <summary>
    /// Gets the send timeout.
    /// </summary>
    /// <value>
    /// The send timeout.
    /// </value>
    public TimeSpan SendTimeout { get; init; } = 10.Seconds();

    /// <summary>
    /// Gets the receive timeout.
    /// </summary>
    /// <value>
    /// The receive timeout.
    /// </value>
    public TimeSpan ReceiveTimeout { get; init; } = 10.Seconds();

    /// <summary>
    /// MTU for bundle downloads
    /// </summary>
    public int? Mtu { get; init; }
}
