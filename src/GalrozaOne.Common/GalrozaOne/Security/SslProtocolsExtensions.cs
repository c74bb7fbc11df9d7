/*
 * Maps a set of SSL/TLS protocol flags to a single channel type and version pair, such as (Tls,
 * 1.2).
 */
using System.Security.Authentication;
using GalrozaOne.Utility;

namespace GalrozaOne.Security;

public static class SslProtocolsExtensions
{
    /// <summary>
    /// Arms are tried from top to bottom, so when several tests could pass, the earliest arm
    /// decides: SSL cases come before TLS, and older versions before newer ones. A value that
    /// passes no test throws NotSupportedException with the value formatted in hex.
    /// </summary>
    public static (SecureChannelType Type, Version Version) GetTypeAndVersion(this SslProtocols protocols) => protocols switch
    {
        _ when protocols.HasAny((SslProtocols)3) => (SecureChannelType.Ssl, new Version(1, 0)),
        _ when protocols.HasAny(SslProtocols.Ssl2) => (SecureChannelType.Ssl, new Version(2, 0)),
        _ when protocols.HasAny(SslProtocols.Ssl3) => (SecureChannelType.Ssl, new Version(3, 0)),

        _ when protocols.HasAny(SslProtocols.Tls) => (SecureChannelType.Tls, new Version(1, 0)),
        _ when protocols.HasAny(SslProtocols.Tls11) => (SecureChannelType.Tls, new Version(1, 1)),
        _ when protocols.HasAny(SslProtocols.Tls12) => (SecureChannelType.Tls, new Version(1, 2)),
        _ when protocols.HasAny(SslProtocols.Tls13) => (SecureChannelType.Tls, new Version(1, 3)),

        _ => throw new NotSupportedException($"Unknown protocol {protocols:X}")
    };
}
