using System.Collections.Immutable;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using GalrozaOne.Annotations;
using GalrozaOne.Aspect;
using GalrozaOne.Cache;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Exceptions;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.MrAdvice.Advice;
using AccountName = GalrozaOne.Core.Objects.Security.AccountName;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Events;
using GalrozaOne.Reflection;
using GalrozaOne.Server.Attributes;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.IO.FS9;
using GalrozaOne.Utility;
using IServiceProvider = System.IServiceProvider;
using GalrozaOne.Security.Credentials.Universal;
using System.Reflection;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using ICredentialsSet = GalrozaOne.Security.Credentials.Universal.ICredentialsSet;

namespace GalrozaOne.Server.Client;

/// <summary>
/// Prilanix API client
/// </summary>
[LightDispose]
public class PrilanixApiClient : IPrilanixServiceProvider, IServiceProvider, IDisposable
{
    /// <summary>
    /// Gets the server nodes.
    /// </summary>
    readonly ServerNode[] serverNodes;
    /// <summary>
    /// The service provider
    /// </summary>
    readonly IServiceProvider serviceProvider;
    /// <summary>
    /// The credentials set
    /// </summary>
    readonly ICredentialsSet credentialsSet;
    /// <summary>
    /// if set to <c>true</c>, server nodes are overridden
    /// </summary>
    private readonly bool serverNodesIsOverride;
    /// <summary>
    /// The parameters
    /// </summary>
    private readonly PrilanixClientParameters parameters;
    /// <summary>
    /// runtime instances
    /// </summary>
    private readonly IDictionary<Type, object> runtimeInstances = new Dictionary<Type, object>();
    /// <summary>
    /// global instances
    /// </summary>
    private static readonly ICache<PrilanixApiClientKey, PrilanixApiClient> globalInstances = new MemoryCache<PrilanixApiClientKey, PrilanixApiClient>();

    private Version? apiLevel;

    /// <summary>
    /// Gets the client level.
    /// </summary>
    /// <value>
    /// The client level.
    /// </value>
    private Version? ApiLevel { get => this.apiLevel; set => this.apiLevel = value; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PrilanixApiClient" /> class.
    /// </summary>
    /// <param name="prilanixClient">The Prilanix client.</param>
    /// <param name="credentialsSet">The credentials set.</param>
    /// <param name="serverNodes">The server nodes to request services from.</param>
    /// <param name="serverNodesIsOverride">if set to <c>true</c>, server nodes are overridden.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="localApiServiceProvider">The local API service provider, if any.</param>
    /// <param name="apiLevel">The client API level.</param>
    protected PrilanixApiClient(PrilanixClient prilanixClient, ICredentialsSet? credentialsSet, IEnumerable<ServerNode>? serverNodes, bool serverNodesIsOverride, PrilanixClientParameters? parameters, IServiceProvider? localApiServiceProvider, Version? apiLevel = null)
    {
        this.serverNodes = serverNodes?.ToArray();
        serviceProvider = localApiServiceProvider;
        PrilanixClient = prilanixClient;
        ApiLevel = apiLevel;
        // Connection events from the underlying client are re-raised as this instance's Connecting
        // event.
        prilanixClient.Connecting += OnPrilanixClientConnecting;
        this.credentialsSet = credentialsSet;
        this.serverNodesIsOverride = serverNodesIsOverride;
        this.parameters = parameters;
    }

    /// <summary>
    /// Gets the prilanix client.
    /// </summary>
    /// <value>
    /// The prilanix client.
    /// </value>
    protected PrilanixClient PrilanixClient { get; }

    /// <summary>
    /// Gets the credentials set.
    /// </summary>
    /// <value>
    /// The credentials set.
    /// </value>
    public ICredentialsSet? CredentialsSet => this.credentialsSet;

    /// <summary>
    /// Occurs when connection quality has issues.
    /// </summary>
    public event EventHandler<PrilanixQualityEventArgs> Connecting;

    /// <summary>
    /// Cleanup service for a given parameter set
    /// </summary>
    /// <param name="disposing">disposing.</param>
    public void LightDispose(bool disposing)
    {
        // Disposing also disposes the PrilanixClient, which clients from GetServiceProvider share.
        PrilanixClient.SafeDispose();
    }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<(ServerNode ServerNode, PrilanixServerConnectionStatus Status)> GetStatus()
    {
        return serverNodes.Select(s => (s, PrilanixClient.GetStatus(s.GetEntryPath().Uri)));
    }

    /// <summary>
    /// Resets the status.
    /// </summary>
    public void ResetStatus()
    {
    }

    /// <summary>
    /// Gets the API
    /// </summary>
    /// <param name="coreAccount">The core account.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="localApiServiceProvider">The local API service provider, if any.</param>
    /// <param name="serverNodesOverride">override the nodes in the account..</param>
    /// <returns>Prilanix API client.</returns>
    public static PrilanixApiClient Get(CoreAccount coreAccount, PrilanixClientParameters? parameters = null, IServiceProvider? localApiServiceProvider = null, ServerNode[]? serverNodesOverride = null)
    {
        // When an override is given, it replaces the account's nodes and is marked as an override.
        // Even an empty override array counts as one, because only null falls back to the account
        // nodes.
        var key = new PrilanixApiClientKey(coreAccount, parameters, localApiServiceProvider, serverNodesOverride?.List() ?? coreAccount.ServerNodes, serverNodesOverride != null);

        // Clients are shared per key. The factory runs only when no client is cached for an equal
        // key.
        return globalInstances.Get(key, k => Create(k.CoreAccount, k.ServerNodes, k.IsOverride, k.Parameters, k.LocalApiServiceProvider));
    }

    /// <summary>
    /// Gets the service client for a specific interface
    /// </summary>
    /// <typeparam name="TPrilanixApi">The type of the prilanix API.</typeparam>
    /// <param name="coreAccount">The core account.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="localApiServiceProvider">The local API service provider, if any.</param>
    /// <param name="serverNodesOverride">override the nodes in the account..</param>
    /// <returns>Prilanix API client.</returns>
    public static TPrilanixApi Get<TPrilanixApi>(CoreAccount coreAccount, PrilanixClientParameters? parameters = null, IServiceProvider? localApiServiceProvider = null, ServerNode[]? serverNodesOverride = null) where TPrilanixApi : class
    {
        return Get(coreAccount, parameters, localApiServiceProvider, serverNodesOverride).AsService<TPrilanixApi>();
    }

    /// <summary>
    /// Gets the Prilanix API client, bound directly to the specified server, "replicated":
    /// no balancing, nor rewrite of entries are performed.
    /// </summary>
    /// <typeparam name="TPrilanixApi">The type of the prilanix API.</typeparam>
    /// <param name="credentialsSet">The credentials set.</param>
    /// <param name="serverNodes">The server nodes to replicate on.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="localApiServiceProvider">The local API service provider, if any.</param>
    /// <returns></returns>
    public static TPrilanixApi GetReplicated<TPrilanixApi>(ICredentialsSet credentialsSet, IEnumerable<ServerNode> serverNodes, PrilanixClientParameters? parameters, IServiceProvider? localApiServiceProvider = null)
    {
        // Replicated clients are not cached, and each call builds a new one.
        var prilanixApi = new ReplicatedPrilanixApiRestClient(null, serverNodes, localApiServiceProvider, credentialsSet, parameters);
        return prilanixApi.Handle<TPrilanixApi>();
    }

    /// <summary>
    /// Creates a new Prilanix API
    /// </summary>
    /// <param name="credentialsSet">The credentials set.</param>
    /// <param name="serverNodes">The server nodes.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="localApiServiceProvider">The local API service provider, if any.</param>
    /// <returns>new Prilanix API</returns>
    public static PrilanixApiClient Create(ICredentialsSet credentialsSet, IEnumerable<ServerNode> serverNodes, PrilanixClientParameters? parameters, IServiceProvider? localApiServiceProvider = null)
    {
        // Nodes passed here are treated as an override, so balancing never applies.
        return Create(credentialsSet, serverNodes, true, parameters, localApiServiceProvider);
    }

    /// <summary>
    /// Creates a new Prilanix API
    /// </summary>
    /// <param name="credentialsSet">The credentials set.</param>
    /// <param name="serverNodes">The server nodes.</param>
    /// <param name="serverNodesIsOverride">if set to <c>true</c> the server nodes are overridden.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="localApiServiceProvider">The local API service provider, if any.</param>
    /// <returns>
    /// new Prilanix API
    /// </returns>
    private static PrilanixApiClient Create(ICredentialsSet credentialsSet, IEnumerable<ServerNode> serverNodes, bool serverNodesIsOverride, PrilanixClientParameters? parameters, IServiceProvider? localApiServiceProvider)
    {
        var prilanixClient = PrilanixClient.Create(credentialsSet, parameters);
        return new PrilanixApiClient(prilanixClient, credentialsSet, serverNodes, serverNodesIsOverride, parameters, localApiServiceProvider, null);
    }

    #region Service

    /// <summary>
    /// Gets the service provider for the given API level
    /// </summary>
    /// <param name="apiLevel">The API level. If not specified, the default API is returned.</param>
    /// <returns>Service provider</returns>
    public IServiceProvider GetServiceProvider(Version? apiLevel)
    {
        if (apiLevel == null)
            return this;
        // The new client shares the same PrilanixClient but starts with an empty service cache, so
        // services are resolved again with the level filter.
        return new PrilanixApiClient(PrilanixClient,
            credentialsSet, serverNodes, serverNodesIsOverride, parameters, serviceProvider, apiLevel);
    }

    /// <summary>
    /// GetService
    /// </summary>
    /// <param name="serviceType">Type of the service.</param>
    /// <returns>
    /// Service
    /// </returns>
    public object? GetService(Type serviceType)
    {
        // The lock covers the whole lookup, including the feature requests to nodes. Concurrent
        // first requests for any type wait on each other.
        lock (runtimeInstances)
        {
            if (runtimeInstances.TryGetValue(serviceType, out var instance))
                return instance;
            var serviceNamespaces = serviceType.GetCustomAttributes<WebNamespaceAttribute>().Select(a => a.Namespace).ToArray();
            return GetRemoteService(serviceNamespaces, serviceType);
        }
    }

    /// <summary>
    /// Gets the remote service.
    /// </summary>
    /// <param name="namespaces">The namespaces.</param>
    /// <param name="type">The type.</param>
    /// <returns>Service</returns>
    /// <exception cref="InvalidOperationException">Only an interface with [WebNamespace] can be requested for Prilanix API</exception>
    private object? GetRemoteService(ICollection<string> namespaces, Type type)
    {
        if (namespaces.Count == 0)
            throw new InvalidOperationException("Only an interface with [WebNamespace] can be requested for Prilanix API");

        var allSuccess = true;
        if (serverNodes != null)
        {
            var balancingType = GetBalancingType(type);
            foreach (var serverNode in GetBalancedWhereAvailable(balancingType))
            {
                if (ApiLevel != null)
                {
                    // When this instance is bound to an API level, nodes reporting a lower level
                    // are skipped. If every node is lower, null is returned and cached.
                    if (PrilanixClient.GetFeatures(serverNode.GetEntryPath().Uri).ApiLevel < ApiLevel)
                        continue;
                }
                var (service, success) = GetRemoteService(serverNode, namespaces, type);
                if (service != null)
                {
                    // Only a successful lookup is remembered. Every returned service comes from a
                    // successful call, so in practice the returned service is always cached.
                    if (success)
                        this.runtimeInstances[type] = service;
                    return service;
                }

                allSuccess &= success;
            }
        }
        // A null is cached only when every tried node answered. A type that no node exposes is
        // never looked up again on this instance.
        if (allSuccess)
            this.runtimeInstances[type] = null;
        return null;
    }

    /// <summary>
    /// Gets the balanced where available.
    /// </summary>
    /// <param name="balancingType">Type of the balancing.</param>
    /// <returns></returns>
    private IEnumerable<ServerNode> GetBalancedWhereAvailable(BalancingType balancingType)
    {
        return PrilanixClient.WhereAvailable(GetServerNodes(balancingType));
    }

    /// <summary>
    /// Gets the server nodes for a given balancing type.
    /// </summary>
    /// <param name="balancingType">Type of the balancing.</param>
    /// <returns>Server nodes</returns>
    /// <exception cref="ArgumentOutOfRangeException">balancingType - null</exception>
    private IEnumerable<ServerNode> GetServerNodes(BalancingType balancingType)
    {
        return balancingType switch
        {
            BalancingType.None => serverNodes,
            BalancingType.Any => RandomBalance(serverNodes.AsEnumerable().Reverse()),
            BalancingType.Storage => serverNodes.Where(QualifiesForStorage).Reverse(),
            _ => throw new ArgumentOutOfRangeException(nameof(balancingType), balancingType, null),
        };
    }

    /// <summary>
    /// Orders the given nodes, local nodes first.
    /// </summary>
    /// <param name="nodes">The nodes.</param>
    /// <returns>ordered nodes</returns>
    private static IEnumerable<ServerNode> RandomBalance(IEnumerable<ServerNode> nodes)
    {
        return nodes.OrderBy(n => !n.IsLocal());
    }

    /// <summary>
    /// Determines whether the server node exposes storage.
    /// </summary>
    /// <param name="serverNode">The server node.</param>
    /// <returns>True if the node has the storage namespace</returns>
    private bool QualifiesForStorage(ServerNode serverNode)
    {
        return PrilanixClient.GetFeatures(serverNode.GetEntryPath().Uri).HasNamespace("/s9/{account}/storage");
    }

    /// <summary>
    /// Determines wether or not, balancing is allowed
    /// </summary>
    /// <returns>True if balancing is allowed, false if not</returns>
    private bool IsBalancingAllowed()
    {
        // private disk operations; no balancing (so we don't balance calls TO private disks, who would need to replicate across servers)
        // however, we do allow balance calls FROM private disk; so that Web.Api and IMAP can expose things across multiple servers
        var credential = this.credentialsSet?.GetCredential();
        // Balancing is allowed only when a credential exists and its hierarchy depth is at most 1.
        // Deeper credentials always get the plain node order.
        return !(credential == null || credential.GetHierarchyDepth() > 1);
    }

    /// <summary>
    /// Allows the balancing.
    /// </summary>
    /// <returns></returns>
    protected virtual bool AllowBalancing()
    {
        return IsBalancingAllowed();
    }

    /// <summary>
    /// Gets the type of the balancing for a given type.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>Balancing type</returns>
    private BalancingType GetBalancingType(Type type)
    {
        // Explicitly given nodes are never balanced, so callers get them in the order they passed.
        if (serverNodesIsOverride)
            return BalancingType.None;
        if (!AllowBalancing())
            return BalancingType.None;
        // Only types marked with DataWrapper are spread across nodes. Every other type uses the
        // listed order.
        if (type.GetCustomAttribute<DataWrapperAttribute>() != null)
            return BalancingType.Any;
        return BalancingType.None;
    }

    /// <summary>
    /// Gets the type of the balancing for a given namespace.
    /// </summary>
    /// <param name="namespace">The @namespace.</param>
    /// <returns></returns>
    private BalancingType GetBalancingType(string @namespace)
    {
        // Unlike the type-based overload, this one does not check the override flag. Only the
        // credential decides here.
        if (!AllowBalancing())
            return BalancingType.None;
        switch (@namespace)
        {
            // Only the "analytics" namespace is spread. Account file systems such as storage stay
            // in listed order.
            case "analytics":
                return BalancingType.Any;
            default:
                return BalancingType.None;
        }
    }

    /// <summary>
    /// Gets the remote service.
    /// </summary>
    /// <param name="serverNode">The server node.</param>
    /// <param name="namespaces">The namespaces.</param>
    /// <param name="type">The type.</param>
    /// <returns>Service</returns>
    private (object?, bool) GetRemoteService(ServerNode serverNode, ICollection<string> namespaces, Type type)
    {
        // local optimization: if we're on the same host, we don't go through the REST API
        if (serverNode.IsLocal() && this.serviceProvider != null)
        {
            var instance = GetLocalService(type);
            if (instance != null)
                return (instance, true);
        }

        // use remote node
        return GetRemoteServiceNode(serverNode, namespaces, type);
    }

    /// <summary>
    /// Gets the local service.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>Local service (if any)</returns>
    private object? GetLocalService(Type type)
    {
        if (this.serviceProvider == null)
            return null;
        return this.serviceProvider.AsService(type);
    }

    /// <summary>
    /// Gets the remote service node.
    /// </summary>
    /// <param name="serverNode">The server node.</param>
    /// <param name="namespaces">The namespaces.</param>
    /// <param name="type">The type.</param>
    /// <returns>Remote service node</returns>
    private (object?, bool) GetRemoteServiceNode(ServerNode serverNode, ICollection<string> namespaces, Type type)
    {
        var entryPath = serverNode.GetEntryPath();
        try
        {
            var features = PrilanixClient.GetFeatures(entryPath.Uri);
            // A node qualifies if it exposes any one of the type's namespaces, not all of them.
            if (namespaces.Any(features.Namespaces.Contains))
            {
                var prilanixApi = CreateSinglePrilanixApiRestClient(entryPath);
                return (prilanixApi.Handle(type), true);
            }
            // Null with success means the node answered but lacks the namespace. The caller then
            // moves on to the next node without marking a failure.
            return (null, true);
        }
        catch (IOException) { }
        catch (SocketException) { }
        catch (FileSystem9Exception) { }
        // Null with failure means the node could not be reached. Only IO, socket and FS9 errors
        // are absorbed here. Any other exception propagates to the caller.
        return (null, false);
    }

    /// <summary>
    /// Creates the single prilanix API rest client.
    /// </summary>
    /// <param name="serverNodePath">The serverNodePath URI.</param>
    /// <returns></returns>
    protected virtual SinglePrilanixApiRestClient CreateSinglePrilanixApiRestClient(EntryPath serverNodePath)
    {
        // The account name comes from the credential matching this node's entry path. It is null
        // when there is no credentials set.
        var accountName = this.credentialsSet?.GetCredential(serverNodePath).AsAccountName();
        return new SinglePrilanixApiRestClient(serverNodePath.Uri, PrilanixClient, accountName, false);
    }

    #endregion Service

    #region FileSystem

    /// <summary>
    /// Tries to create a file system.
    /// </summary>
    /// <param name="accountNameOverride">Name of the account.</param>
    /// <typeparam name="TInterface">The type of the interface.</typeparam>
    /// <returns></returns>
    public IFileSystem9? TryOpenFileSystem<TInterface>(AccountName? accountNameOverride = null) where TInterface : class
    {
        return TryOpenFileSystem<TInterface>(out _, accountNameOverride);
    }

    /// <summary>
    /// Tries to create a file system.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <typeparam name="TInterface">The type of the interface.</typeparam>
    /// <param name="selectedServers">Servers used in the process.</param>
    /// <returns></returns>
    public IFileSystem9? TryOpenFileSystem<TInterface>(out ImmutableArray<ServerNode> selectedServers, AccountName? accountName = null) where TInterface : class
    {
        var @namespace = WebNamespaceAttribute.Get<TInterface>();
        return TryOpenFileSystem(@namespace, out selectedServers, accountName);
    }

    /// <summary>
    /// Tries to create a file system.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public IFileSystem9? TryOpenFileSystem(string? @namespace, AccountName? accountName = null)
    {
        return TryOpenFileSystem(@namespace, out _, accountName);
    }

    /// <summary>
    /// Tries to create a file system.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <param name="accountNameOverride">Name of the account.</param>
    /// <param name="selectedServers">Servers used in the process.</param>
    /// <returns></returns>
    public IFileSystem9? TryOpenFileSystem(string? @namespace, out ImmutableArray<ServerNode> selectedServers, AccountName? accountNameOverride = null)
    {
        // Without nodes there is nothing to try. This returns null and no servers, without
        // throwing.
        if (serverNodes == null)
        {
            selectedServers = ImmutableArray<ServerNode>.Empty;
            return null;
        }

        var exceptions = new List<FileSystem9ConnectionException>();
        var balancingType = GetBalancingType(@namespace);
        foreach (var serverNode in GetBalancedWhereAvailable(balancingType))
        {
            try
            {
                var fileSystem9 = TryOpenFileSystem(@namespace, accountNameOverride, serverNode);
                if (fileSystem9 != null)
                {
                    // Only the single node that opened the file system is reported.
                    selectedServers = ImmutableCollectionsMarshal.AsImmutableArray(new[] { serverNode });
                    return fileSystem9;
                }
            }
            catch (FileSystem9ConnectionException exception)
            {
                exceptions.Add(exception);
            }
        }

        // Connection errors surface only when no node succeeded. A later success discards earlier
        // failures.
        if (exceptions.Count > 0)
        {
            var exception = exceptions.First();
            // Only the first failure's entry path is reported. The other failures are dropped.
            throw new FileSystem9ConnectionException("Can’t connect to some servers", exception.EntryPath, exception);
        }

        // This point is reached when no node was available or none exposed the namespace. The
        // result is null, and no error is raised.
        selectedServers = ImmutableArray<ServerNode>.Empty;
        return null;
    }

    /// <summary>
    /// Tries to create a file system.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <param name="accountNameOverride">Name of the account.</param>
    /// <param name="serverNode">The server node.</param>
    /// <returns>primary file system</returns>
    private IFileSystem9? TryOpenFileSystem(string? @namespace, AccountName? accountNameOverride, ServerNode serverNode)
    {
        // The in-process path is taken only when the provider actually has a keyrings or storage
        // API for this namespace. Otherwise even the local host is reached over the network.
        if (serverNode.IsLocal() && IsLocalNamespace(@namespace))
            return OpenLocalFileSystem(@namespace, accountNameOverride);
        return OpenRemoteFileSystem(@namespace, accountNameOverride, serverNode);
    }

    /// <summary>
    /// Gets the service.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <returns></returns>
    private object? GetLocalNamespace(string? @namespace)
    {
        switch (@namespace)
        {
            // Both the full route and the short name map to the same local API.
            case "/s9/{account}/keyrings":
            case "keyrings":
                return this.serviceProvider?.GetService<IKeyringsPrilanixApi9>();
            case "/s9/{account}/storage":
            case "storage":
                return this.serviceProvider?.GetService<IStoragePrilanixApi9>();
            default:
                return null;
        }
    }
    /// <summary>
    /// Determines whether this instance can open a local file system.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <returns></returns>
    private bool IsLocalNamespace(string? @namespace)
    {
        return GetLocalNamespace(@namespace) != null;
    }

    /// <summary>
    /// Tries to create a file system locally.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    private IFileSystem9? OpenLocalFileSystem(string? @namespace, AccountName? accountName)
    {
        // The cast assumes the keyrings and storage APIs implement IFilePrilanixApi9.
        // IsLocalNamespace has already ensured the lookup is not null.
        var filePrilanixApi9 = (IFilePrilanixApi9)GetLocalNamespace(@namespace);
        var fileSystem9 = filePrilanixApi9.CreateFileSystem();
        if (accountName == null)
            return fileSystem9;
        // With an account, the file system is rooted at that account's directory under the API's
        // account directory. Without one, the whole file system is returned.
        return fileSystem9.Chroot(EntryPath.Relative(accountName.FullName, filePrilanixApi9.AccountDirectory));
    }

    /// <summary>
    /// Tries to create a file system remotely.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="serverNode">The server node.</param>
    /// <returns></returns>
    private IFileSystem9? OpenRemoteFileSystem(string? @namespace, AccountName? accountName, ServerNode serverNode)
    {
        var entryPath = serverNode.GetEntryPath();
        // A null namespace skips the feature check and opens the node root.
        if (@namespace == null || PrilanixClient.GetFeatures(entryPath.Uri).HasNamespace(@namespace))
        {
            // An explicit account wins. Otherwise it is taken from the credential for this node,
            // and it may stay null.
            accountName ??= this.credentialsSet?.GetCredential(entryPath)?.AsAccountName();
            var nameAccountDirectory = GetNamedAccountDirectory(entryPath, accountName, @namespace);
            // Every remote open builds a new file system with this client's certificate, proxy and
            // timeout settings.
            var remoteFileSystem9 = new PrilanixFileSystem9(this.parameters?.AllowInvalidCertificate ?? false);
            remoteFileSystem9.SetCredentials(this.credentialsSet);
            remoteFileSystem9.SetProxy(this.parameters?.ProxyConfiguration);
            remoteFileSystem9.SetTimeout(this.parameters?.RetryTimeout, this.parameters?.ConnectTimeout, null, null);
            return remoteFileSystem9.Chroot(nameAccountDirectory);
        }
        return null;
    }

    private static EntryPath GetNamedAccountDirectory(EntryPath entryPath, AccountName? accountName, string? @namespace)
    {
        // there is no namespace, so we don't have account directory
        if (@namespace == null)
            return entryPath;

        // "{account}" is replaced, then the path is split into segments. For example,
        // "/s9/{account}/storage" with account "x" becomes entryPath/s9/x/storage. With no
        // account, empty parts are removed, giving entryPath/s9/storage.
        return entryPath / (@namespace.Replace("{account}", accountName?.FullName ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries));
    }

    #endregion FileSystem

    #region Fail secure

    public static TResult UsingFilesystem<TInterface, TResult>(AccountName accountName, IEnumerable<ServerNode> serverNodes, Func<IFileSystem9, TResult> func, PrilanixClientParameters? parameters = null, IServiceProvider? localApiServiceProvider = null) where TInterface : class
    {
        // The client is created just for this call and disposed on return, after the file system.
        using var prilanixApiClient = Create(accountName, serverNodes, true, parameters, localApiServiceProvider);
        var fileSystem9 = prilanixApiClient.TryOpenFileSystem<TInterface>(accountName);
        using (fileSystem9)
        {
            // The file system can be null when no node exposes the namespace, so func must accept
            // that.
            return func(fileSystem9!);
        }
    }

    /// <summary>
    /// Failsafe. Executes the first function, and return its result.
    /// If the first function throws an exception, the second one is executed and its result is returned.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="first">First function.</param>
    /// <param name="second">Second function, executed on failure.</param>
    /// <returns>First result if success, success result elsewhere.</returns>
    public static TResult FailSafe<TResult>(Func<TResult> first, Func<TResult> second)
    {
        try
        {
            return first();
        }
        catch (FileSystem9ConnectionException)
        {
            // Connection errors are rethrown and never trigger the fallback. Only other failures
            // of the first function lead to the second.
            throw;
        }
        catch (ConnectionException)
        {
            throw;
        }
        catch (Exception)
        {
            // ignored
        }
        // The second function runs outside the try. Its exceptions reach the caller.
        return second();
    }

    /// <summary>
    /// Failsafe. Executes the first function (no result)
    /// If the first action throws an exception, the second one is executed.
    /// </summary>
    /// <param name="first">First action.</param>
    /// <param name="second">Second action, executed on failure.</param>
    public static void FailSafe(Action first, Action second)
    {
        try
        {
            first();
            return;
        }
        catch (FileSystem9ConnectionException)
        {
            // As with the result-returning overload, connection failures propagate and only other
            // exceptions switch to the second action.
            throw;
        }
        catch (ConnectionException)
        {
            throw;
        }
        catch (Exception)
        {
            // ignored
        }
        // Reached only when the first action threw a non-connection exception.
        second();
    }
    #endregion

    #region Event handlers

    /// <summary>
    /// Called when the Prilanix client connects.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PrilanixQualityEventArgs"/> instance containing the event data.</param>
    private void OnPrilanixClientConnecting(object? sender, PrilanixQualityEventArgs e)
    {
        this.Connecting.Raise(this, e);
    }
    #endregion

    #region Service provider

    /// <inheritdoc />
    /// <summary>
    /// Dispose this.
    /// </summary>
    public void Dispose()
    {
        GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }
    #endregion

    /// <summary>
    /// Key for cached global instances
    /// </summary>
    private sealed class PrilanixApiClientKey : IEquatable<PrilanixApiClientKey>
    {
        public CoreAccount CoreAccount { get; }
        public PrilanixClientParameters? Parameters { get; }
        public IServiceProvider? LocalApiServiceProvider { get; }
        public IReadOnlyList<ServerNode> ServerNodes { get; }
        public bool IsOverride { get; }

        public PrilanixApiClientKey(CoreAccount coreAccount, PrilanixClientParameters? parameters, IServiceProvider? localApiServiceProvider, IReadOnlyList<ServerNode> serverNodes, bool isOverride)
        {
            CoreAccount = coreAccount;
            Parameters = parameters;
            LocalApiServiceProvider = localApiServiceProvider;
            ServerNodes = serverNodes;
            IsOverride = isOverride;
        }

        public bool Equals(PrilanixApiClientKey? other)
        {
            if (other == null)
                return false;
            // The local service provider is compared by reference and the nodes by order. The same
            // nodes listed in another order give a different key and so a separate cached client.
            return CoreAccount.SafeEquals(other.CoreAccount)
                   && Parameters.SafeEquals(other.Parameters)
                   && ReferenceEquals(LocalApiServiceProvider, other.LocalApiServiceProvider)
                   && ServerNodes.SequenceEqual(other.ServerNodes)
                   && IsOverride == other.IsOverride;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as PrilanixApiClientKey);
        }

        public override int GetHashCode()
        {
            // Nodes are left out of the hash. Keys that differ only by their node list land in the
            // same bucket, and Equals still tells them apart through SequenceEqual.
            return CoreAccount.GetSafeHashCode() ^ Parameters.GetSafeHashCode() ^ LocalApiServiceProvider.GetSafeHashCode() ^ IsOverride.GetHashCode();
        }
    }
}
