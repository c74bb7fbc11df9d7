namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// Extensions to make status checks
/// </summary>
public static class PrilanixServerConnectionStatusExtensions
{
    /// <summary>
    /// Only Valid allows a connection; Pending and every failure status return false.
    /// </summary>
    public static bool CanConnect(this PrilanixServerConnectionStatus status)
        => status == PrilanixServerConnectionStatus.Valid;
}
