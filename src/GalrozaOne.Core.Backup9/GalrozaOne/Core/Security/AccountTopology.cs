/*
 * Resolves which server nodes serve an account by asking the administration API of candidate nodes
 * for the account's ancestor servers, and falls back to the brand nodes when no node answers.
 * Lookups made with credentials go through a one-hour cache keyed by account and brand nodes. A
 * seven-day thread-safe store keeps the last resolved topology per key, and its nodes are queried
 * before the brand nodes, so a known topology is reused while it still answers.
 */
using GalrozaOne.Async;
using GalrozaOne.Cache;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using System.Security.Authentication;

namespace GalrozaOne.Core.Security;

public static class AccountTopology
{
    // default timeout of 1h
    private static readonly ICache<(AccountName AccountName, ServerNodes BrandNodes), ServerNodes> AccountTopologyCache = new MemoryCache<(AccountName AccountName, ServerNodes BrandNodes), ServerNodes>(1.h());

    // fail-safe, it stays as long as possible
    private static readonly ICache<(AccountName AccountName, ServerNodes BrandNodes), ServerNodes> AccountTopologyFailsafeCache = CacheFactory.AsThreadSafe(new MemoryCache<(AccountName AccountName, ServerNodes BrandNodes), ServerNodes>(7.days()));

    /// <summary>
    /// A non-empty overrideNodes array is returned as is and skips both caches and every server
    /// query; null or empty falls through to the normal lookup.
    /// </summary>
    public static ServerNodes GetServers(this AccountName accountName, ICredentialsSet? credentialsSet, ServerNodes brandNodes, PrilanixClientParameters parameters, ServerNode[]? overrideNodes = null)
    {
        if (overrideNodes != null && overrideNodes.Length > 0)
        {
            return new ServerNodes(overrideNodes);
        }

        return GetServersFromCache(accountName, credentialsSet, brandNodes, parameters);
    }

    /// <summary>
    /// A non-null serverNodes replaces brandNodes both in the cache key and as the final fallback;
    /// the synchronous lookup runs through AsyncUtility.Await.
    /// </summary>
    public static Task<ServerNodes> GetServersAsync(this AccountName accountName, ICredentialsSet? credentialsSet, ServerNodes serverNodes, ServerNodes brandNodes, PrilanixClientParameters parameters)
        => AsyncUtility.Await(() => GetServersFromCache(accountName, credentialsSet, serverNodes ?? brandNodes, parameters));

    private static ServerNodes GetServersFromCache(AccountName accountName, ICredentialsSet? credentialsSet, ServerNodes brandNodes, PrilanixClientParameters? parameters)
    {
        // Without credentials no query can succeed, so the cache is skipped and LoadServers ends
        // up returning brandNodes.
        if (credentialsSet == null)
            return LoadServers(accountName, null, brandNodes, parameters);

        // On a miss, the credentials of the caller that missed are used for the load, and its
        // result is then served to later callers with the same account and brand nodes.
        return AccountTopologyCache.Get((accountName, brandNodes), key => LoadServers(key.AccountName, credentialsSet, key.BrandNodes, parameters));
    }

    private static ServerNodes LoadServers(AccountName accountName, ICredentialsSet? credentialsSet, ServerNodes brandNodes, PrilanixClientParameters? parameters)
    {
        // On a miss cachedServerNodes stays null, so the first TryGetServers returns null at once
        // and the brand nodes are queried next.
        AccountTopologyFailsafeCache.TryGet((accountName, brandNodes), out var cachedServerNodes);
        var serverNodes = TryGetServers(accountName, credentialsSet, cachedServerNodes, parameters) ??
                          TryGetServers(accountName, credentialsSet, brandNodes, parameters) ??
                          brandNodes;
        // Only credentialed results are stored, and only when they differ from the stored value,
        // so an unchanged topology causes no write.
        if (credentialsSet != null && !serverNodes.Equals(cachedServerNodes))
            AccountTopologyFailsafeCache.Set((accountName, brandNodes), serverNodes);
        return serverNodes;
    }

    private static ServerNodes? GetAccountServerNodes(IAdministrationPrilanixApi9? api, AccountName accountName)
    {
        if (api == null)
            return null;
        // Only the first entry of the ancestor relation is used; an empty reply yields null.
        var accountNodes = api.GetServers(accountName, RequestedAccountRelation.Ancestors).FirstOrDefault();
        if (accountNodes == null)
            return null;
        return accountNodes.ServerNodes;
    }

    private static ServerNodes? TryGetServers(AccountName accountName, ICredentialsSet? credentialsSet, IEnumerable<ServerNode>? serverNodes, PrilanixClientParameters? parameters)
    {
        if (credentialsSet == null)
            return null;
        if (serverNodes == null)
            return null;
        // A single client with no nodes of its own is shared; each candidate node is attached per
        // attempt, and the client is disposed after FirstOrDefault has finished querying.
        using var api = PrilanixApi9Client.Create(new PrilanixApi9ClientParameters(credentialsSet, Array.Empty<ServerNode>()), parameters);
        // Select is lazy, so nodes are tried in order and querying stops at the first node that
        // returns a topology.
        return serverNodes.Select(s => TryGetServers(api, s, accountName)).FirstOrDefault(a => a != null);
    }

    private static ServerNodes? TryGetServers(PrilanixApi9Client? api, ServerNode serverNode, AccountName accountName)
    {
        try
        {
            var accountTopologyApi = api.WithServer(serverNode).AsService<IAdministrationPrilanixApi9>();
            if (accountTopologyApi == null)
                return null;
            ServerNodes? topology = null;
            var foundTopology = GetAccountServerNodes(accountTopologyApi, accountName);
            if (foundTopology != null)
            {
                topology = foundTopology;
                // An empty topology counts as no answer, so the caller moves on to the next node.
                if (topology.Count > 0)
                    return topology;
            }
        }
        catch (FileNotFoundException)
        {
            // expected exception, but dotnet trace is too scary
        }
        catch (GalrozaOne.IO.FS9.Exceptions.FileSystem9EntryNotFoundException)
        {
            // expected exception, but dotnet trace is too scary
        }
        catch (AuthenticationException)
        {
            // expected exception, but dotnet trace is too scary
        }
        catch (Exception exception)
        {
            // Unlisted exceptions are logged and then treated like the quiet ones: null, and the
            // next node is tried.
            Event9.PersistentLog.WriteFormat(Log9Level.Error, $"Unexpected exception when loading servers: {exception}");
        }
        return null;
    }
}
