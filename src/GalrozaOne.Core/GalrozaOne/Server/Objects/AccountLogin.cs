using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Secret;
using JetBrains.Annotations;

/// <summary>
/// Server account related objects
/// </summary>
namespace GalrozaOne.Server.Objects;

/// <summary>
/// Account login
/// </summary>
[DataContract(Name = "AccountLogin")]
public record AccountLogin : AccountCredential
{
    /// <summary>
    /// Server transport (https) certificates
    /// </summary>
    [DataMember(Name = "ServerCertificates", EmitDefaultValue = false)]
    [CanBeNull]
    public ServerCertificates? ServerCertificates { get; init; }

    /// <summary>
    /// Server certificate PEM
    /// </summary>
    [DataMember(Name = "ServerTransportCertificatePem", EmitDefaultValue = false)]
    [CanBeNull]
    public string? ServerTransportCertificatePem { get; init; }

    /// <summary>
    /// See private keys in <see cref="ServerCertificates"/>.
    /// </summary>
    public X509Certificate2? ServerTransportCertificate => ServerTransportCertificatePem is null
        ? null
        : X509Certificate2.CreateFromPem(ServerTransportCertificatePem);

    /// <summary>
    /// Request ID.
    /// Allows to prevent replay attacks, but should be considered optional.
    /// </summary>
    [DataMember(Name = "RequestID", EmitDefaultValue = false)]
    [CanBeNull]
    public string? RequestID { get; init; }
}
