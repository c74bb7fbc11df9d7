using GalrozaOne.Security.Certificates;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// Information about connection
/// </summary>
[DataContract(Name = "PrilanixServerConnectionInformation")]
public class PrilanixServerConnectionInformation
{
    /// <summary>
    /// The target host
    /// </summary>
    [DataMember(Name = "Host")]
    public readonly string Host;

    /// <summary>
    /// The target mirror
    /// </summary>
    [DataMember(Name = "Mirror")]
    public readonly Uri Mirror;

    /// <summary>
    /// The connection status
    /// </summary>
    [DataMember(Name = "ConnectionStatus")]
    public readonly PrilanixServerConnectionStatus ConnectionStatus;

    /// <summary>
    /// Gets the server certificate.
    /// </summary>
    /// <value>
    /// The server certificate.
    /// </value>
    public X509Certificate2? AuthenticationCertificate { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PrilanixServerConnectionInformation"/> class.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <param name="mirror">The mirror.</param>
    /// <param name="connectionStatus">The connection status.</param>
    /// <param name="serverCertificate">The server certificate.</param>
    public PrilanixServerConnectionInformation(string host, Uri mirror, PrilanixServerConnectionStatus connectionStatus, X509Certificate2? serverCertificate)
    {
        // The fields are readonly, so only the constructor sets them; the certificate goes through
        // the same setter the serializer uses.
        Host = host;
        Mirror = mirror;
        ConnectionStatus = connectionStatus;
        SetServerCertificate(serverCertificate);
    }

    /// <summary>
    /// Single assignment point for the certificate, shared by the constructor and by
    /// deserialization of the literal form.
    /// </summary>
    private void SetServerCertificate(X509Certificate2? serverCertificate)
    {
        AuthenticationCertificate = serverCertificate;
    }

    /// <summary>
    /// The certificate is serialized as a base64 line rather than as an object; reading it back
    /// rebuilds the certificate from that text.
    /// </summary>
    [DataMember(Name = "ServerCertificate")]
    public string? LiteralCertificate
    {
        get => AuthenticationCertificate?.ToBase64Line();
        // A null literal is passed to the conversion as is, so the outcome for a missing
        // certificate depends on that extension.
        set => SetServerCertificate(X509CertificateUtility.FromBase64Line(value));
    }
}
