using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Server.Client.Http;

namespace GalrozaOne.Server.Client;

/// <summary>
/// Provides Prilanix API services (remote through REST, or local).
/// </summary>
public interface IPrilanixServiceProvider : IServiceProvider
{
    /// <summary>
    /// Gets the connection status of each server node.
    /// </summary>
    IEnumerable<(ServerNode ServerNode, PrilanixServerConnectionStatus Status)> GetStatus();

    /// <summary>
    /// Forgets the known connection status.
    /// </summary>
    void ResetStatus();
}
