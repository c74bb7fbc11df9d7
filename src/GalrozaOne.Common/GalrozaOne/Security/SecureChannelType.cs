namespace GalrozaOne.Security;

/// <summary>
/// Type of secure channel
/// </summary>
public enum SecureChannelType
{
    /// <summary>
    /// Legacy SSL
    /// </summary>
    Ssl,
    /// <summary>
    /// Default - TLS
    /// </summary>
    Tls,
}
