namespace GalrozaOne.Security.Certificates;

/// <summary>
/// Indicates process that use certificate
/// </summary>
[Flags]
public enum CertificateUsage
{
    /// <summary>
    /// None
    /// </summary>
    None = 0,
    /// <summary>
    /// Default
    /// </summary>
    Default = None,
    /// <summary>
    /// The certificate will be used to generate another certificate
    /// </summary>
    CreateCertificate = 2,
}
