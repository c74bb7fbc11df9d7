/*
 * Extension methods on PrilanixApi9Client that choose a file system for an account on a server.
 * The server-name overload narrows the client to that one server. It first tries an SDFS path
 * built from the namespace, then falls back to the namespace's file system rooted at the account's
 * directory. Generic overloads read the namespace from WebNamespaceAttribute on the interface type
 * and forward it to the namespace-based overloads.
 */
using System.Collections.Immutable;
using GalrozaOne.Annotations;
using GalrozaOne.Core;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Server.Client.Unified;

public static class PrilanixServiceProviderExtensions
{
    public static IFileSystem9 TryGetFileSystem<TInterface>(this PrilanixApi9Client prilanixServiceProvider, AccountName? accountName = null) where TInterface : class
    {
        var @namespace = WebNamespaceAttribute.Get<TInterface>();
        return prilanixServiceProvider.TryGetFileSystem(@namespace, accountName);
    }

    public static IFileSystem9? TryGetFileSystem(this PrilanixApi9Client prilanixServiceProvider, string server, AccountName accountName, string? @namespace)
    {
        // A null server name falls back to "localhost".
        server ??= "localhost";

        // first, SDFS API
        var withServers = prilanixServiceProvider.WithServer(server);
        var fileSystem9 = withServers?.TryGetSdfsFileSystem(accountName, @namespace);
        if (fileSystem9 == null)
        {
            // With no server-scoped client there is nothing to fall back to, so the result is
            // null.
            if (withServers == null)
                return null;
            // SDFS lookup failed or had no namespace, so use the plain namespace file system
            // instead.
            fileSystem9 = withServers.TryGetLocalFileSystem(accountName, @namespace);
        }

        return fileSystem9;
    }

    public static PrilanixApi9Client WithServer(this PrilanixApi9Client prilanixServiceProvider, ServerNode serverNode)
    {
        // Wraps the node in a one-item list so the multi-server overload can be reused.
        return prilanixServiceProvider.WithServers(new SingleItemList<ServerNode>(serverNode));
    }

    public static PrilanixApi9Client WithServer(this PrilanixApi9Client prilanixServiceProvider, string serverName)
    {
        return prilanixServiceProvider.WithServer(ServerNode.FromServerName(serverName));
    }

    private static IFileSystem9? TryGetLocalFileSystem(this PrilanixApi9Client prilanixServiceProvider, AccountName accountName, string? @namespace) =>
        prilanixServiceProvider.TryGetFileSystem(@namespace, accountName)?.Chroot((AnyPath)EntryPath.Relative(accountName.FullName), false);

    private static IFileSystem9? TryGetSdfsFileSystem(this PrilanixApi9Client prilanixServiceProvider, AccountName accountName, string? @namespace)
    {
        // No SDFS path can be built without a namespace; returning null makes the caller use the
        // local fallback.
        if (@namespace == null)
            return null;
        // For namespace "files" this asks for "/s9/{account}/files", keeping the "{account}" text
        // as written and passing accountName alongside.
        return prilanixServiceProvider.TryGetFileSystem("/s9/{account}/" + @namespace, accountName);
    }

    public static IFileSystem9 TryOpenFileSystem<TInterface>(this PrilanixApi9Client prilanixServiceProvider, out ImmutableArray<ServerNode> selectedServers, AccountName? accountName = null) where TInterface : class
    {
        var @namespace = WebNamespaceAttribute.Get<TInterface>();
        return prilanixServiceProvider.TryOpenFileSystem(@namespace, out selectedServers, accountName);
    }

    /// <summary>
    /// The selected servers are discarded.
    /// </summary>
    public static IFileSystem9 TryOpenFileSystem<TInterface>(this PrilanixApi9Client prilanixServiceProvider, AccountName? accountName = null) where TInterface : class =>
        prilanixServiceProvider.TryOpenFileSystem<TInterface>(out _, accountName);
}
