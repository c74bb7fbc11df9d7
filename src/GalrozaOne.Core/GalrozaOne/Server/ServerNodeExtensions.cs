using GalrozaOne.Core.Objects.Network;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.Server;

/// <summary>
/// Server node addressing.
/// </summary>
public static class ServerNodeExtensions
{
    /// <summary>
    /// Gets the root entry path of a server node: <c>prilanix://host[:port]/</c>.
    /// </summary>
    public static EntryPath GetEntryPath(this ServerNode serverNode)
        => EntryPath.FromUri(new Uri($"{ServerDefinitions.Scheme}://{UriExtensions.JoinHostPort(serverNode.Host, serverNode.Port)}/"));
}
