namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// Provides information about a server connection status
/// </summary>
public enum PrilanixServerConnectionStatus
{
    /// <summary>
    /// To avoid nonsense, <c>noConnection</c> is actually the default
    /// </summary>
    NoConnection,
    /// <summary>
    /// It was possible to connect but server is not Prilanix (HTTP server answered)
    /// </summary>
    NoPrilanixServer,
    /// <summary>
    /// Server is Prilanix but certificate is not proved to be valid or has not been provided
    /// </summary>
    NoValidCertificate,
    /// <summary>
    /// Everything is valid
    /// </summary>
    Valid,
    /// <summary>
    /// Testing is pending
    /// </summary>
    Pending,
}
