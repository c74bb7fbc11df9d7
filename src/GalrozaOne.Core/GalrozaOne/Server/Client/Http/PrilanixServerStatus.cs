/*
 * A cacheable, serializable record of one server's reachability: its URIs, TLS protocol,
 * certificate and connection status. Setting ConnectionStatus stamps an expiry time measured from
 * the current time, so failed or pending results age out of an expiring cache, while Valid and
 * unlisted statuses leave no expiry time. The certificate is stored and serialized only as a
 * base64 line and decoded on read.
 */
using GalrozaOne.Cache;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Utility;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// Status of a Prilanix server
/// </summary>
[DataContract(Name = "PrilanixServerStatus")]
public record PrilanixServerStatus : IExpiringCacheEntry
{
    private readonly DateTimeOffset? _expirationTime;
    private readonly PrilanixServerConnectionStatus _connectionStatus;

    public PrilanixServerStatus()
    {
    }

    /// <summary>
    /// Copies the expiry and status fields directly rather than through the ConnectionStatus init,
    /// so a copy keeps the original expiry instead of restamping it from now; a `with` that sets
    /// ConnectionStatus does restamp.
    /// </summary>
    [SetsRequiredMembers]
    protected PrilanixServerStatus(PrilanixServerStatus original)
    {
        _expirationTime = original._expirationTime;
        LiteralAuthenticationCertificate = original.LiteralAuthenticationCertificate;
        Uri = original.Uri;
        MirrorUri = original.MirrorUri;
        _connectionStatus = original._connectionStatus;
        TlsProtocol = original.TlsProtocol;
    }

    /// <summary>
    /// Explicit interface member, so it is reachable only through IExpiringCacheEntry.
    /// </summary>
    bool? IExpiringCacheEntry.HasExpired => DateTimeOffsetUtility.IsExpired(_expirationTime, GalrozaOne.Time.Now.DateTimeOffset);

    [DataMember(Name = "AuthenticationCertificate")]
    public string? LiteralAuthenticationCertificate { get; init; }

    /// <summary>
    /// Not a data member; it is derived from LiteralAuthenticationCertificate on each get.
    /// </summary>
    public X509Certificate2? AuthenticationCertificate
    {
        get => X509CertificateUtility.FromBase64Line(LiteralAuthenticationCertificate);
        init => LiteralAuthenticationCertificate = value?.ToBase64Line();
    }

    /// <summary>
    /// The URI that can receive connections
    /// </summary>
    [DataMember(Name = "Uri")]
    public Uri? Uri { get; init; }

    /// <summary>
    /// The URI that can be used for mirror
    /// </summary>
    [DataMember(Name = "MirrorUri")]
    public Uri? MirrorUri { get; init; }

    /// <summary>
    /// The connection status as given by client
    /// </summary>
    [DataMember(Name = "ConnectionStatus")]
    public required PrilanixServerConnectionStatus ConnectionStatus
    {
        get => _connectionStatus;
        init
        {
            _connectionStatus = value;
            var now = Time.Now.DateTimeOffset;
            var duration = value switch
            {
                PrilanixServerConnectionStatus.NoConnection => (TimeSpan?)5.Minutes(),
                PrilanixServerConnectionStatus.NoPrilanixServer => (TimeSpan?)15.Minutes(),
                PrilanixServerConnectionStatus.NoValidCertificate => (TimeSpan?)30.Minutes(),
                PrilanixServerConnectionStatus.Pending => (TimeSpan?)1.Minutes(),
                PrilanixServerConnectionStatus.Valid => null,
                _ => null,
            };
            // For example, NoPrilanixServer set at 10:00 gives an expiry of 10:15, and Pending set
            // then gives 10:01.
            _expirationTime = duration == null ? null : now + duration;
        }
    }

    [DataMember(Name = "TlsProtocol")]
    public SslProtocols? TlsProtocol { get; init; }
}
