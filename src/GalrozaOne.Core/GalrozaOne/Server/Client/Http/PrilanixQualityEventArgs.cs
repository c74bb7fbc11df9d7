namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// Quality test event arguments
/// </summary>
public class PrilanixQualityEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PrilanixQualityEventArgs"/> class.
    /// </summary>
    /// <param name="connectionInformation">The connection information.</param>
    public PrilanixQualityEventArgs(PrilanixServerConnectionInformation connectionInformation)
    {
        // Wraps an already built information object as is; no copy is made, so the event shares it
        // with the caller.
        ConnectionInformation = connectionInformation;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PrilanixQualityEventArgs"/> class.
    /// </summary>
    /// <param name="serverName">Name of the server.</param>
    /// <param name="serverMirror">The server mirror.</param>
    /// <param name="status">The connection status.</param>
    /// <param name="serverCertificate">The server certificate.</param>
    public PrilanixQualityEventArgs(string serverName, Uri serverMirror, PrilanixServerConnectionStatus status, System.Security.Cryptography.X509Certificates.X509Certificate2? serverCertificate)
    {
        // Builds the information from its parts; the certificate may be null when none was seen
        // during the attempt.
        ConnectionInformation = new(serverName, serverMirror, status, serverCertificate);
    }

    /// <summary>
    /// Gets the connection status
    /// </summary>
    public PrilanixServerConnectionInformation ConnectionInformation { get; }
}
