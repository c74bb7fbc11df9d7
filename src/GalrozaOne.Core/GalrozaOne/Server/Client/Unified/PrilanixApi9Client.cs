using System;
using GalrozaOne.Log;
using Exception = System.Exception;

namespace GalrozaOne.Server.Client.Unified
{
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Linq;
	using System.Reflection;
	using GalrozaOne.Annotations;
	using GalrozaOne.Aspect;
	using GalrozaOne.Cache;
	using GalrozaOne.Core.IO.FS9;
	using GalrozaOne.Core.Objects.Network;
	using GalrozaOne.Core.Objects.Security;
	using GalrozaOne.Events;
	using GalrozaOne.Http;
	using GalrozaOne.IO.FS9;
	using GalrozaOne.IO.FS9.Exceptions;
	using GalrozaOne.IO.FS9.Security;
	using GalrozaOne.IO.FS9.Transactions;
	using GalrozaOne.MrAdvice.Advice;
	using GalrozaOne.Reflection;
	using GalrozaOne.Security.Credentials.Universal;
	using GalrozaOne.Server.Attributes;
	using GalrozaOne.Server.Client.Http;
	using GalrozaOne.Server.IO.FS9;
	using GalrozaOne.Utility;
	using JetBrains.Annotations;

	/// <summary>
	/// Prilanix Api client
	/// </summary>
	[LightDispose]
	public partial class PrilanixApi9Client : IServiceProvider, IAutoDisposable
	{
		/// <summary>
		/// Clones share the root's REST client, credentials, parameters, local provider and event;
		/// only the root sets them, and the getters below always read them through root.
		/// </summary>
		private readonly PrilanixApi9Client root;
		private PrilanixClient? prilanixClient;
		/// <summary>
		/// Per-instance caches: each clone keeps its own entries, and only the root clears them on
		/// dispose.
		/// </summary>
		private readonly ICache<ClientCacheKey, ServiceHandle> cache = new MemoryCache<ClientCacheKey, ServiceHandle>(true, null);
		private readonly ICache<ClientCacheKey, IFileSystem9> fileSystemCache = new MemoryCache<ClientCacheKey, IFileSystem9>(true, null);
		private readonly IServiceProvider? localApiServiceProvider;
		private readonly bool throwWhenNotSupported;
		private readonly ICredentialsSet? credentialsSet;
		private readonly PrilanixClientParameters prilanixClientParameters;
		private readonly PrilanixApi9ClientReplication replication;
		private readonly IReadOnlyList<ServerNode>? serverNodes;
		private readonly Version? apiLevel;
		private event EventHandler<PrilanixQualityEventArgs>? connecting;

		/// <summary>
		/// Initializes a new instance of the <see cref="PrilanixApi9Client" /> class.
		/// </summary>
		/// <param name="rootClient">The root client (used in clones).</param>
		/// <param name="replication">The replication.</param>
		/// <param name="serverNodes">The server nodes.</param>
		/// <param name="apiLevel">The API level (null: don’t care).</param>
		protected PrilanixApi9Client(PrilanixApi9Client rootClient,
			PrilanixApi9ClientReplication replication, IEnumerable<ServerNode>? serverNodes, Version? apiLevel)
		{
			// Takes the root of the given client, not the client itself, so a clone of a clone
			// still points at the original root.
			root = rootClient.root;
			this.replication = replication;
			if (serverNodes != null)
				this.serverNodes = serverNodes.List();
			this.apiLevel = apiLevel;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PrilanixApi9Client" /> class.
		/// </summary>
		/// <param name="prilanixApi9ClientParameters">The prilanix API9 client parameters.</param>
		/// <param name="prilanixClientParameters">The prilanix client parameters.</param>
		/// <param name="localApiServiceProvider">The local API service provider (directly linked API, for cases where the API is hosted by the app itself).</param>
		/// <param name="throwWhenNotSupported">if set to <c>true</c> [throw when not supported].</param>
		protected PrilanixApi9Client(PrilanixApi9ClientParameters? prilanixApi9ClientParameters,
			PrilanixClientParameters prilanixClientParameters, IServiceProvider? localApiServiceProvider, bool throwWhenNotSupported)
		{
			root = this;
			credentialsSet = prilanixApi9ClientParameters?.Credentials;
			this.prilanixClientParameters = prilanixClientParameters ?? PrilanixClientParameters.Default;
			this.localApiServiceProvider = localApiServiceProvider;
			this.throwWhenNotSupported = throwWhenNotSupported;
			// Null when no parameters are given; GetServerNodes then returns null, so a server
			// list has to be set (for example through WithServers) before services are requested.
			serverNodes = prilanixApi9ClientParameters?.ServerNodes.List();
		}

		/// <summary>
		/// Tries to open file system.
		/// </summary>
		/// <param name="namespace">The namespace.</param>
		/// <param name="selectedServers">The selected servers.</param>
		/// <param name="accountName">optional account name</param>
		/// <returns></returns>
		public IFileSystem9? TryOpenFileSystem(string @namespace,
			out ImmutableArray<ServerNode> selectedServers, AccountName? accountName)
		{
			// Without an explicit account, the account comes from the credentials set; it is null
			// when there are no credentials.
			return TryNewFileSystem(new ClientCacheKey(accountName ?? GetApiAccountName(), @namespace, GetServerNodes(), GetReplication()), out selectedServers);
		}

		private IFileSystem9 TryOpenFileSystem(ClientCacheKey key)
		{
			// The cache factory needs a value or an exception, so a missing file system becomes
			// FileSystem9ConnectionException here rather than null.
			return TryNewFileSystem(key, out _) ?? throw new FileSystem9ConnectionException("Can’t open filesystem for API " + key.GetNamespaceName(), null);
		}

		private IFileSystem9? TryNewFileSystem(ClientCacheKey key, out ImmutableArray<ServerNode> selectedServers)
		{
			TimeSpan? retryTimeout = GetPrilanixClientParameters()?.RetryTimeout;
			// A null RetryTimeout gives null retry parameters; StartTry is then called on null,
			// presumably an extension that handles that case.
			return TryNewFileSystem(key, retryTimeout == null ? null : (HttpConnectionRetryParameters)retryTimeout, out selectedServers);
		}

		private IFileSystem9? TryNewFileSystem(ClientCacheKey key, HttpConnectionRetryParameters? httpConnectionRetry,
			out ImmutableArray<ServerNode> selectedServers)
		{
			// The outer loop retries the whole node sweep, not single nodes. It stops on the first
			// file system, when tries run out, or on a fatal result, where every node failed
			// without trying.
			var retry = httpConnectionRetry.StartTry();
			while (true)
			{
				var fileSystemAttempt = GetReplication() switch
				{
					PrilanixApi9ClientReplication.None => TryNewFileSystem(key.GetNamespaceName(), key.GetAccount(), key.GetServerNodes(), out selectedServers),
					PrilanixApi9ClientReplication.Optimistic => TryNewReplicatedFileSystem(key, out selectedServers, true),
					PrilanixApi9ClientReplication.Pessimistic => TryNewReplicatedFileSystem(key, out selectedServers, false),
					_ => throw new ArgumentOutOfRangeException("Unhandled value", (Exception?)null)
				};
				// Once retries are exhausted the last attempt's value is returned, even when it is
				// null.
				if (fileSystemAttempt.GetValue() != null || !retry.HasNextTry())
					return fileSystemAttempt.GetValue();
				if (fileSystemAttempt.IsFatal())
					return null;
			}
		}

		/// <summary>
		/// Tries to create a file system, returns as soon as one server node is connected
		/// </summary>
		/// <param name="api">The API.</param>
		/// <param name="accountName">Name of the account.</param>
		/// <param name="serverNodes">The server nodes.</param>
		/// <param name="selectedServers">The selected servers.</param>
		/// <returns></returns>
		private FileSystemResult<IFileSystem9> TryNewFileSystem(string? api, AccountName? accountName, IEnumerable<ServerNode> serverNodes, out ImmutableArray<ServerNode> selectedServers)
		{
			var attemptedOnce = false;
			foreach (var serverNode in serverNodes)
			{
				var fileSystemAttempt = TryNewFileSystem(api, accountName, serverNode);
				// Non-short-circuit OR: attemptedOnce becomes true as soon as any node gave a
				// non-fatal result, and later fatal results don't reset it.
				attemptedOnce = !fileSystemAttempt.IsFatal() | attemptedOnce;
				if (fileSystemAttempt.GetValue() == null)
					continue;
				selectedServers = ImmutableArray.Create(serverNode);
				return fileSystemAttempt;
			}
			selectedServers = ImmutableArray<ServerNode>.Empty;
			// Absent means at least one node was tried and retrying may help; Fatal means no node
			// gave a non-fatal result, and the retry loop then stops at once. With an empty node
			// list the result is Fatal.
			return attemptedOnce ? FileSystemResult<IFileSystem9>.Absent : FileSystemResult<IFileSystem9>.Fatal;
		}

		private FileSystemResult<IFileSystem9> TryNewFileSystem(string? api, AccountName? accountName,
			ServerNode serverNode)
		{
			// A local node first tries the in-process API. If it doesn't offer the service, the
			// same node falls back to REST.
			if (IsLocal(serverNode))
			{
				var localFileSystemAttempt = TryCreateFileSystemLocally(api, accountName);
				if (localFileSystemAttempt.GetValue() != null)
					return localFileSystemAttempt;
			}

			return CreateFileSystemRemotely(api, accountName, serverNode);
		}

		private FileSystemResult<IFileSystem9> TryNewReplicatedFileSystem(ClientCacheKey key, out ImmutableArray<ServerNode> selectedServers, bool optimistic)
		{
			// Only the first local node is used for the in-process file system.
			var localNode = key.GetServerNodes().FirstOrDefault(IsLocal);
			var localFileSystemAttempt =
				localNode is not null ? TryCreateFileSystemLocally(key.GetNamespaceName(), key.GetAccount()) : FileSystemResult<IFileSystem9>.Fatal;
			// When the local file system succeeded, local nodes are skipped here so the same node
			// isn't replicated twice. Read() materializes the list so each node is connected once,
			// not once per enumeration.
			var remoteAttempts = key.GetServerNodes().Where(n => localFileSystemAttempt.GetValue() is null || !IsLocal(n))
				.Select(n => (attempt: TryNewFileSystem(key.GetNamespaceName(), key.GetAccount(), n), node: n)).Read();
			var hasRemoteNodes = remoteAttempts.Where(r => r.attempt.GetValue() is not null).Read();
			if (localFileSystemAttempt.GetValue() is null && !hasRemoteNodes.Any()) {
				// neither local nor remote succeeded: fatal only if all attempts were fatal
				selectedServers = ImmutableArray<ServerNode>.Empty;
				// The result is Fatal only when the local attempt and every remote attempt were
				// fatal; any Absent remote result allows a retry.
				if (localFileSystemAttempt.IsFatal() && remoteAttempts.All(r => r.attempt.IsFatal()))
					return FileSystemResult<IFileSystem9>.Fatal;
				return FileSystemResult<IFileSystem9>.Absent;
			}

			// selectedServers lists only the remote nodes; the local node, if used, is passed
			// separately to ReplicatedAccountFileSystem9.
			selectedServers = [.. hasRemoteNodes.Select(x => x.node)];
			var local = localFileSystemAttempt.GetValue() is not null ? new KeyValuePair<ServerNode, IFileSystem9>(localNode!, localFileSystemAttempt.GetValue()) : (KeyValuePair<ServerNode, IFileSystem9>?)null;
			return new FileSystemResult<IFileSystem9>(new ReplicatedAccountFileSystem9(local,
				hasRemoteNodes.Select(r => new KeyValuePair<ServerNode, IFileSystem9>(r.node, r.attempt.GetValue())),
				optimistic));
		}

		private object? GetService(string? service)
		{
			// Each service accepts both the full namespace template and a short alias. Any other
			// name returns null, so TryCreateFileSystemLocally then reports no value.
			switch (service)
			{
				case "/s9/{account}/keyrings":
				case "keyrings":
					return GetServiceProviderForClientOptions()?.GetService<IKeyringsPrilanixApi9>();
				case "/s9/{account}/storage":
				case "storage":
					return GetServiceProviderForClientOptions()?.GetService<IStoragePrilanixApi9>();
				case "/s9/{account}/data":
				case "data":
					return GetServiceProviderForClientOptions()?.GetService<IDataPrilanixApi9>();

			}
			// nothing found
			return null;
		}

		private bool HasService(string service)
		{
			return GetService(service) != null;
		}

		private FileSystemResult<IFileSystem9> TryCreateFileSystemLocally(string? service, AccountName? accountName)
		{
			// The cast assumes every service returned above implements IFilePrilanixApi9; a service
			// that doesn't makes this throw InvalidCastException.
			var fileService = (IFilePrilanixApi9?)GetService(service);
			if (fileService == null)
				return new FileSystemResult<IFileSystem9>(null);
			var fileSystem = fileService.CreateFileSystem();
			// ReSharper disable once ConvertIfStatementToReturnStatement
			if (accountName == null)
				return new FileSystemResult<IFileSystem9>(fileSystem);
			// Without an account the whole service file system is returned. With one, it is
			// chrooted to that account's directory, given relative to the service's account
			// directory.
			return new FileSystemResult<IFileSystem9>(fileSystem.Chroot(
				EntryPath.Relative(accountName.FullName, fileService.AccountDirectory)));
		}

		private FileSystemResult<IFileSystem9> CreateFileSystemRemotely(string? api, AccountName? accountName, ServerNode serverNode)
		{
			PrilanixFileSystem9 remoteFileSystem;
			try
			{
				var serverNodePath = GetServerNodePath(serverNode);
				// An unreachable node returns Absent (non-fatal) so the sweep can move to the next
				// node.
				if (GetPrilanixClient().GetStatus(serverNodePath.Uri).CanConnect() == false)
					return FileSystemResult<IFileSystem9>.Absent;
				// The node is reachable but doesn't serve the namespace. This also gives a
				// non-fatal null result.
				if (api != null && !GetPrilanixClient().GetFeatures(serverNodePath.Uri).HasNamespace(api))
					return new FileSystemResult<IFileSystem9>(null);
				var entryPath = GetServerPath(serverNodePath, accountName, api);
				// Each call builds a new remote file system with the root's parameters; caching is
				// done by fileSystemCache.
				remoteFileSystem = new PrilanixFileSystem9(GetPrilanixClientParameters()?.AllowInvalidCertificate == true);
				remoteFileSystem.SetCredentials(GetCredentialsSet());
				remoteFileSystem.SetProxy(GetPrilanixClientParameters()?.ProxyConfiguration);
				remoteFileSystem.SetTimeout(GetPrilanixClientParameters()?.RetryTimeout,
					GetPrilanixClientParameters()?.ConnectTimeout, GetPrilanixClientParameters()?.ReceiveTimeout,
					GetPrilanixClientParameters()?.SendTimeout);
				// The MTU is set only when configured; otherwise the file system keeps its own
				// default.
				if (GetPrilanixClientParameters()?.Mtu is { } mtu)
					remoteFileSystem.SetMtu(mtu);
				return new FileSystemResult<IFileSystem9>(remoteFileSystem.Chroot(entryPath));
			}
			catch (FileSystem9ConnectionException)
			{
				// this is a recoverable error, we just try the next host
				return FileSystemResult<IFileSystem9>.Absent;
			}
		}

		/// <summary>
		/// Get the API path at the server node
		/// </summary>
		/// <param name="serverNodePath">The server node path.</param>
		/// <param name="accountName">Name of the account.</param>
		/// <param name="service">The API.</param>
		private static EntryPath GetServerPath(EntryPath serverNodePath, AccountName? accountName, string? service)
		{
			// storage: no API specified => root
			if (service == null)
				return serverNodePath;
			// storage: direct destination without username
			service = service.Replace("{account}", accountName?.FullName ?? "");
			// Empty segments are dropped, so the leading '/' and any double slash (left by an
			// empty account) add no path parts. Example: "/s9/{account}/storage" with account "a"
			// gives node path / "s9" / "a" / "storage".
			return serverNodePath / service.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
		}

		private ServiceHandle? GetCachedValue(ClientCacheKey key)
		{
			// The cache factory: replication None yields a client for a single node, any other
			// mode a replicated client.
			return GetReplication() == PrilanixApi9ClientReplication.None
				? CreateSingleSharedApiClient(key)
				: CreateReplicatedSharedApiClient(key);
		}

		/// <summary>
		/// Creates a Prilanix API REST service from the first available server node.
		/// </summary>
		/// <param name="key">The cache key.</param>
		/// <returns></returns>
		private ServiceHandle? CreateSingleSharedApiClient(ClientCacheKey key)
		{
			// GetAvailableServerNodes is lazy and throws at the end if no node was reachable. The
			// first node that yields a handle ends enumeration, so that check is skipped once a
			// handle is found.
			foreach (var serverNode in GetAvailableServerNodes(key))
			{
				var serviceHandle = CreateSharedApiClient(serverNode, key.GetServiceType());
				if (serviceHandle == null)
					continue;
				return serviceHandle;
			}
			return null;
		}

		/// <summary>
		/// Creates Prilanix replicated API REST service.
		/// </summary>
		/// <param name="key">The cache key.</param>
		/// <returns></returns>
		private ServiceHandle CreateReplicatedSharedApiClient(ClientCacheKey key)
		{
			// Read() forces the full enumeration, so the "Can’t connect to any server" exception
			// is thrown here when nothing is reachable.
			var serverNodes = GetAvailableServerNodes(key).Read();
			Log9.WriteDebug($"CreateReplicatedService {key.GetServiceType()} for nodes:");
			foreach (var serverNode in serverNodes)
				Log9.WriteDebug($"- {serverNode}");
			var sharedService = (IAdvice)new ReplicatedPrilanixApiRestClient(key.GetAccount(), serverNodes, GetServiceProviderForClientOptions(), GetCredentialsSet(), GetPrilanixClientParameters());
			// The handle owns the replicated client and disposes it when the cache entry is
			// disposed.
			return new ServiceHandle(sharedService.Handle(key.GetServiceType()), true);
		}

		/// <summary>
		/// Creates a Prilanix API service for a single server node.
		/// </summary>
		/// <param name="serverNode">The server node.</param>
		/// <param name="serviceType">Type of the service.</param>
		/// <returns></returns>
		private ServiceHandle? CreateSharedApiClient(ServerNode serverNode, Type serviceType)
		{
			// try to create locally
			if (IsLocal(serverNode) && GetServiceProviderForClientOptions() != null)
			{
				// A local node can skip REST only when a local provider exists and resolves the
				// type; otherwise it falls back to REST.
				var localApi = TryCreateLocalSharedApiClient(serviceType);
				if (localApi != null)
					return localApi;
			}
			// fallback to REST
			return CreateRemoteSharedApiClient(serverNode, serviceType);
		}

		private ServiceHandle? TryCreateLocalSharedApiClient(Type serviceType)
		{
			var serviceProvider = GetServiceProviderForClientOptions();
			var service = serviceProvider == null ? null : ServiceProviderUtility.AsService(serviceProvider, serviceType);
			if (service == null)
				return null;
			// Not owned: the in-process service belongs to the provider, so disposing the cache
			// entry must not dispose it.
			return new ServiceHandle(service, false);
		}

		private ServiceHandle? CreateRemoteSharedApiClient(ServerNode serverNode, Type serviceType)
		{
			try
			{
				var serverNodePath = GetServerNodePath(serverNode);
				var sharedService = (IAdvice)CreateSinglePrilanixApiRestClient(serverNodePath);
				// Remote clients are owned by the handle and disposed with it.
				return new ServiceHandle(sharedService.Handle(serviceType), true);
			}
			catch (System.IO.IOException)
			{
			}
			catch (System.Net.Sockets.SocketException)
			{
			}
			catch (FileSystem9Exception)
			{
			}

			// no service: return null!
			return null;
		}

		/// <summary>
		/// Creates a new single node service instance.
		/// </summary>
		/// <param name="serverNodePath"></param>
		protected virtual SinglePrilanixApiRestClient CreateSinglePrilanixApiRestClient(EntryPath serverNodePath)
		{
			// choose account to request
			var credentials = GetCredentialsSet()?.GetCredential(serverNodePath).AsAccountName();
			// The credentials that match this node path choose the account. throwWhenNotSupported
			// is always read from root, as clones don't copy it.
			return new SinglePrilanixApiRestClient(serverNodePath.Uri, GetPrilanixClient(), credentials, root.throwWhenNotSupported);
		}

		private PrilanixClient GetPrilanixClient()
		{
			// Created lazily on the root, once, and shared by every clone; DisposeAllCachedClasses
			// resets it to null.
			return root.prilanixClient ??= root.CreatePrilanixClient();
		}

		private IServiceProvider? GetServiceProviderForClientOptions()
		{
			return root.localApiServiceProvider;
		}

		private ICredentialsSet? GetCredentialsSet()
		{
			return root.credentialsSet;
		}

		private PrilanixClientParameters GetPrilanixClientParameters()
		{
			return root.prilanixClientParameters;
		}

		/// <summary>
		/// Gets the credentials set.
		/// </summary>
		public ICredentialsSet? CredentialsSet => GetCredentialsSet();

		private PrilanixApi9ClientReplication GetReplication()
		{
			return replication;
		}

		private IReadOnlyList<ServerNode> GetServerNodes()
		{
			// May be null; see the constructors.
			return serverNodes!;
		}

		private Version? GetApiLevel()
		{
			return apiLevel;
		}

		private PrilanixClient CreatePrilanixClient()
		{
			// The handler is attached to the root's client, so Connecting events are raised by the
			// root, with the root as sender.
			return PrilanixClient.Create(GetCredentialsSet(), GetPrilanixClientParameters()).Tee(r => r.Connecting += OnPrilanixClientConnecting);
		}

		public IEnumerable<(ServerNode ServerNode, PrilanixServerConnectionStatus Status)> GetStatus()
		{
			// Lazy: each enumeration queries status again.
			return GetServerNodes().Select(n => (n, GetPrilanixClient().GetStatus(GetServerNodePath(n).Uri)));
		}

		public IEnumerable<(ServerNode ServerNode, bool IsAnalytics)> GetServerType()
		{
			// Reported as analytics when the node offers the storage namespace.
			return GetServerNodes().Select(n => (n, GetPrilanixClient().GetFeatures(GetServerNodePath(n).Uri).HasNamespace("/s9/{account}/storage")));
		}

		public void ResetStatus()
		{
			// drop cache entries where no service could be obtained
			GetPrilanixClient().ClearStatus();
			// Keys are copied before removal so the cache isn't changed while it is enumerated.
			foreach (var key in cache.Keys.ToImmutableArray().Where(k => cache.TryGet(k, out ServiceHandle? v) && v == null).Read())
				cache.Remove(key);
		}

		/// <summary>
		/// Gets the service.
		/// </summary>
		/// <param name="serviceType">Type of the service.</param>
		/// <returns></returns>
		public object? GetService(Type serviceType)
		{
			var api = new ClientCacheKey(GetApiAccountName(), serviceType, GetServerNodes(), GetReplication());
			// A cache miss builds the client through GetCachedValue. A null result is cached too,
			// until ResetStatus removes it.
			return GetCache(api)?.GetValue();
		}

		/// <summary>
		/// Tries to get FileSystem.
		/// </summary>
		/// <param name="namespace">The namespace.</param>
		/// <param name="accountName"></param>
		/// <returns></returns>
		public IFileSystem9? TryGetFileSystem(string @namespace, AccountName? accountName = null)
		{
			try
			{
				var key = new ClientCacheKey(accountName ?? GetApiAccountName(), @namespace, GetServerNodes(), GetReplication());
				// Connection failures surface as FileSystem9ConnectionException from
				// TryOpenFileSystem and become null here.
				return GetCachedFileSystem(key);
			}
			catch (FileSystem9Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Creates a clone of this service for a new set of servers.
		/// </summary>
		/// <param name="serversNodes">The servers nodes.</param>
		/// <returns></returns>
		public PrilanixApi9Client WithServers(IEnumerable<ServerNode> serversNodes)
		{
			// Clones always get the original root, so shared state and disposal stay with one
			// instance.
			return Clone(root, GetReplication(), serverNodes: serversNodes, GetApiLevel());
		}

		/// <summary>
		/// Creates a clone of this service for replication.
		/// </summary>
		/// <param name="replication"></param>
		/// <returns></returns>
		public PrilanixApi9Client WithReplication(PrilanixApi9ClientReplication replication =
			PrilanixApi9ClientReplication.Optimistic)
		{
			// Returns this unchanged when the mode already matches, avoiding a new instance with
			// empty caches.
			return GetReplication() == replication
				? this
				: Clone(root, replication, serverNodes: GetServerNodes(), GetApiLevel());
		}

		/// <summary>
		/// Creates a clone of this service for a min API level.
		/// </summary>
		/// <param name="requiredApiLevel">Required API level</param>
		public PrilanixApi9Client WithApiLevel(Version? requiredApiLevel)
		{
			return requiredApiLevel == GetApiLevel() ? this : Clone(root, GetReplication(), serverNodes: GetServerNodes(), requiredApiLevel);
		}

		/// <summary>
		/// Creates a clone of this instance with a new Credentials set.
		/// </summary>
		/// <param name="credentialsSet">The credentials set.</param>
		public PrilanixApi9Client WithCredentialsSet(ICredentialsSet? credentialsSet)
		{
			var parameters = new PrilanixApi9ClientParameters(credentialsSet, GetServerNodes());
			// A new root, not a clone: it gets a new REST client and caches for the new
			// credentials. Replication and API level go back to their defaults.
			return Create(parameters, GetPrilanixClientParameters(), localApiServiceProvider: GetServiceProviderForClientOptions(), root.throwWhenNotSupported);
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <param name="rootClient">The root client.</param>
		/// <param name="replication">The replication.</param>
		/// <param name="serverNodes">The server nodes.</param>
		/// <param name="requiredApiLevel">The API level.</param>
		/// <returns></returns>
		protected virtual PrilanixApi9Client Clone(PrilanixApi9Client rootClient, PrilanixApi9ClientReplication replication,
			IEnumerable<ServerNode> serverNodes, Version? requiredApiLevel)
		{
			return new PrilanixApi9Client(rootClient, replication, serverNodes, requiredApiLevel);
		}

		private ServiceHandle? GetCache(ClientCacheKey key)
		{
			return cache.Get(key, GetCachedValue);
		}

		private IFileSystem9? GetCachedFileSystem(ClientCacheKey key)
		{
			// The factory throws instead of returning null, which keeps failed lookups out of the
			// cache.
			return fileSystemCache.Get(key, TryOpenFileSystem);
		}

		/// <summary>
		/// Get account name of API
		/// </summary>
		/// <returns></returns>
		private AccountName? GetApiAccountName()
		{
			var credentials = GetCredentialsSet();
			return credentials?.GetCredential().AsAccountName();
		}

		#region Servers

		/// <summary>
		/// Enumerates the available server nodes serving the requested namespaces, in balancing order.
		/// </summary>
		/// <param name="key">The key.</param>
		private IEnumerable<ServerNode> GetAvailableServerNodes(ClientCacheKey key)
		{
			var namespaces = key.GetNamespaces().Read();
			var isReachable = false;
			// With balancing, the balanced order is used. GetServerNodes(key) doesn't return null,
			// so the fallback after ?? only covers a null it might yield.
			var serverNodes = GetServerNodes(key)?.Read() ?? GetServerNodes();
			foreach (var serverNode in GetPrilanixClient().WhereAvailable(serverNodes))
			{
				// Local nodes count as reachable and are not checked for namespaces or API level.
				if (serverNode.IsLocal())
					isReachable = true;
				else if (!IsNodeServingNamespaces(serverNode, namespaces, ref isReachable))
					continue;
				yield return serverNode;
			}

			// Runs only after enumeration completes; a caller that stops early never gets here.
			if (!isReachable)
			{
				var exception = new FileSystem9ConnectionException("Can’t connect to any server", null);
				exception.Data.Add("Servers", string.Join(", ", key.GetServerNodes().Select(n => n.Host)));
				exception.Data.Add("Namespaces", string.Join(", ", namespaces));
				throw exception;
			}
		}

		private bool IsNodeServingNamespaces(ServerNode serverNode, IReadOnlyCollection<string> requestedNamespaces, ref bool isReachable)
		{
			var serverUri = GetServerNodePath(serverNode).Uri;
			if (!GetPrilanixClient().GetStatus(serverUri).CanConnect())
			{
				Log9.WriteError($"Server {serverNode.Host} is not available");
				return false;
			}

			isReachable = true;
			var features = GetPrilanixClient().GetFeatures(serverUri);
			// One requested namespace is enough; a node doesn't have to serve all of them.
			if (!requestedNamespaces.Any(n => features.Namespaces.Contains(n)))
			{
				Log9.WriteDebug($"Server {serverNode.Host} does not support namespaces {string.Join(", ", requestedNamespaces)}");
				return false;
			}

			// A null API level means any server level is accepted.
			if (GetApiLevel() is not null && features.ApiLevel < GetApiLevel())
			{
				Log9.WriteError($"Server {serverNode.Host} has API ({features.ApiLevel}) below requested {GetApiLevel()}");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the server node path.
		/// </summary>
		/// <param name="serverNode">The server node.</param>
		private static EntryPath GetServerNodePath(ServerNode serverNode)
		{
			return serverNode.GetEntryPath();
		}

		#endregion
		

		/// <summary>
		/// Connectings to a remote server.
		/// </summary>
		public event EventHandler<PrilanixQualityEventArgs>? Connecting
		{
			// Handlers are stored on the root, so subscribing through a clone gets the events of
			// the shared REST client.
			add => root.connecting += value;
			remove => root.connecting -= value;
		}

		/// <summary>
		/// Creates an instance of PrilanixApiRestClient.
		/// </summary>
		/// <param name="coreAccount">The core account.</param>
		/// <param name="serverNodes">The server nodes.</param>
		/// <param name="prilanixClientParameters">Extra options.</param>
		/// <param name="localApiServiceProvider">The local API service provider (directly linked API, for cases where the API is hosted by the app itself).</param>
		/// <param name="throwWhenNotSupported">if set to <c>true</c> [throw when not supported].</param>
		/// <returns></returns>
		public static PrilanixApi9Client Create(CoreAccount coreAccount, ServerNodes serverNodes, [NotNull] PrilanixClientParameters prilanixClientParameters, IServiceProvider? localApiServiceProvider = null, bool throwWhenNotSupported = false)
		{
			var prilanixApi9ClientParameters = new PrilanixApi9ClientParameters(coreAccount, serverNodes);
			return Create(prilanixApi9ClientParameters, prilanixClientParameters, localApiServiceProvider, throwWhenNotSupported);
		}

		/// <summary>
		/// Creates an instance of PrilanixApiRestClient.
		/// </summary>
		/// <param name="prilanixApi9ClientParameters">The prilanix API9 client parameters.</param>
		/// <param name="prilanixClientParameters">The prilanix client parameters.</param>
		/// <param name="localApiServiceProvider">The local API service provider (directly linked API, for cases where the API is hosted by the app itself).</param>
		/// <param name="throwWhenNotSupported">if set to <c>true</c> [throw when not supported].</param>
		/// <returns></returns>
		public static PrilanixApi9Client Create(PrilanixApi9ClientParameters? prilanixApi9ClientParameters, [NotNull] PrilanixClientParameters prilanixClientParameters, IServiceProvider? localApiServiceProvider = null, bool throwWhenNotSupported = false)
		{
			return new PrilanixApi9Client(prilanixApi9ClientParameters, prilanixClientParameters, localApiServiceProvider, throwWhenNotSupported);
		}

		/// <summary>
		/// Lights the dispose.
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> [disposing].</param>
		public void LightDispose(bool disposing)
		{
			// A clone disposes its root, which clears the shared client and the root's caches. The
			// clone's own caches are not cleared.
			if (root == this)
				DisposeAllCachedClasses();
			else
				root.SafeDispose();
		}

		private void DisposeAllCachedClasses()
		{
			// dispose of the client, we won’t need it anymore
			prilanixClient?.SafeDispose();
			prilanixClient = null;
			cache?.Clear();
			fileSystemCache?.Clear();
		}

		public void Dispose()
		{
			// Disposal goes through the LightDispose aspect, which calls LightDispose(bool).
			GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
		}

		/// <summary>
		/// Cache key for services and file systems.
		/// </summary>
		private sealed class ClientCacheKey : IEquatable<ClientCacheKey>
		{
			private readonly Type? serviceType;
			private readonly string? service;
			private readonly IReadOnlyList<ServerNode> nodes;
			private readonly PrilanixApi9ClientReplication replication;
			private readonly AccountName? accountName;

			/// <summary>
			/// Initializes a new instance of the <see cref="ClientCacheKey"/> class.
			/// </summary>
			/// <param name="accountName">Name of the account.</param>
			/// <param name="serviceType">Type of the service.</param>
			/// <param name="nodes">The nodes.</param>
			/// <param name="replication">The replication mode.</param>
			public ClientCacheKey(AccountName? accountName, Type serviceType, IReadOnlyList<ServerNode> nodes, PrilanixApi9ClientReplication replication)
			{
				this.accountName = accountName;
				this.serviceType = serviceType;
				this.nodes = nodes;
				this.replication = replication;
			}
			
			/// <summary>
			/// Initializes a new instance of the <see cref="ClientCacheKey"/> class.
			/// </summary>
			/// <param name="accountName">Name of the account.</param>
			/// <param name="service">The service.</param>
			/// <param name="nodes">The nodes.</param>
			/// <param name="replication">The replication mode.</param>
			public ClientCacheKey(AccountName? accountName, string service, IReadOnlyList<ServerNode> nodes, PrilanixApi9ClientReplication replication)
			{
				this.accountName = accountName;
				this.service = service;
				this.nodes = nodes;
				this.replication = replication;
			}
			
			/// <summary>
			/// Gets the type of the service.
			/// </summary>
			public Type GetServiceType()
			{
				return serviceType!;
			}
			
			/// <summary>
			/// Gets the service namespace.
			/// </summary>
			public string? GetNamespaceName()
			{
				return service;
			}

			/// <summary>
			/// Gets the API namespaces.
			/// </summary>
			public IEnumerable<string> GetNamespaces()
			{
				if (GetNamespaceName() is { } name)
					return name.ToSingleton();
				// With no namespace string, the namespaces come from [WebNamespace] attributes on
				// the service type, inherited ones included. A type with none throws.
				var namespaces = GalrozaOne.Utility.ReflectionExtensions.GetCustomAttributes<WebNamespaceAttribute>(GetServiceType(), true).Select(a => a.Namespace).Read();
				if (namespaces.Count > 0)
					return namespaces;
				throw new InvalidOperationException("Only an interface with [WebNamespace] can be requested for Prilanix API");
			}

			/// <summary>
			/// Gets the server nodes.
			/// </summary>
			public IReadOnlyList<ServerNode> GetServerNodes()
			{
				return nodes;
			}
			
			/// <summary>
			/// Gets the replication.
			/// </summary>
			public PrilanixApi9ClientReplication GetReplication()
			{
				return replication;
			}
			
			/// <summary>
			/// Gets the name of the account.
			/// </summary>
			public AccountName? GetAccount()
			{
				return accountName;
			}

			/// <summary>
			/// Indicates whether the current object is equal to another object of the same type.
			/// </summary>
			/// <param name="other">An object to compare with this object.</param>
			/// <returns>
			/// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
			/// </returns>
			public bool Equals(ClientCacheKey? other)
			{
				if (other == null)
					return false;
				// Service type and namespace compare by reference or ordinal equality. Nodes are
				// compared in order, so the same nodes in a different order make a different key.
				return GetServiceType() == other.GetServiceType() && GetNamespaceName() == other.GetNamespaceName() && GetAccount() == other.GetAccount() &&
				       GetServerNodes().SequenceEqual(other.GetServerNodes()) && GetReplication() == other.GetReplication();
			}

			/// <summary>
			/// Determines whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj">The object to compare with the current object.</param>
			/// <returns>
			///   <see langword="true" /> if the specified object  is equal to the current object; otherwise, <see langword="false" />.
			/// </returns>
			public override bool Equals(object? obj)
			{
				return Equals(obj as ClientCacheKey);
			}

			/// <summary>
			/// Returns a hash code for this instance.
			/// </summary>
			/// <returns>
			/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
			/// </returns>
			public override int GetHashCode()
			{
				// The account is compared in Equals but isn't hashed; keys that differ only by
				// account share a hash bucket.
				var hashCode = GetServiceType().GetSafeHashCode() ^ GetNamespaceName().GetSafeHashCode();
				// Rotating before each XOR makes the hash depend on node order, matching
				// SequenceEqual in Equals.
				hashCode ^= GetServerNodes().Aggregate(0, (result, node) => result.RotateLeft(2) ^ node.GetHashCode());
				return hashCode ^ GetReplication().GetHashCode().RotateLeft(3);
			}
		}
		
		[LightDispose]
		private sealed class ServiceHandle : IAutoDisposable
		{
			private readonly bool ownsValue;
			private readonly object value;

			public ServiceHandle(object value, bool ownsValue)
			{
				this.ownsValue = ownsValue;
				this.value = value;
			}

			public object GetValue()
			{
				return value;
			}

			public void LightDispose(bool disposing)
			{
				// only owned values are disposed
				if (ownsValue)
					GetValue().TryDispose();
			}

			public void Dispose()
			{
				GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
			}
		}

		private partial struct FileSystemResult<T>
		{
			private readonly T value;
			private readonly bool fatal;

			public FileSystemResult(T value)
				: this(value, false)
			{
			}

			private FileSystemResult(T value, bool fatal)
			{
				this.value = value;
				this.fatal = fatal;
			}

			/// <summary>
			/// Absent: no value, retry allowed. Fatal: no value, nothing could be tried. A null
			/// value built through the public constructor counts as Absent.
			/// </summary>
			public static readonly FileSystemResult<T> Absent = new FileSystemResult<T>(default!, false);
			public static readonly FileSystemResult<T> Fatal = new FileSystemResult<T>(default!, true);

			public readonly T GetValue()
			{
				return value;
			}

			public readonly bool IsFatal()
			{
				return fatal;
			}
		}

		#region Try Servers
		/// <summary>
		/// Returns server nodes in balancing order
		/// </summary>
		/// <returns></returns>
		private IEnumerable<ServerNode> GetServerNodes(ClientCacheKey key)
		{
			return GetServerNodes(GetServerNodesBalancingFor(key));
		}

		private IEnumerable<ServerNode> GetServerNodes(BalancingType balancingType)
		{
			return balancingType switch
			{
				BalancingType.None => GetServerNodes(),
				BalancingType.Any => GetServerNodes().Reverse().OrderBy(n => !IsLocal(n)),
				BalancingType.Storage => GetServerNodes().Where(IsStorage).Reverse(),
				_ => throw new ArgumentOutOfRangeException(nameof(balancingType), balancingType, null),
			};
		}

		private BalancingType GetServerNodesBalancingFor(ClientCacheKey key)
		{
			if (!AllowBalancing())
				return BalancingType.None;
			
			// Balancing applies only to data wrapper types or the analytics namespace. A
			// string-keyed key has no service type, so this path would reach GetCustomAttribute
			// with null.
			if (key.GetServiceType().GetCustomAttribute<DataWrapperAttribute>() != null || key.GetNamespaces().Any(a => a == "analytics"))
				return BalancingType.Any;
			return BalancingType.None;
		}
		#endregion


		#region Check

		/// <summary>
		/// Determines whether the specified server node is local.
		/// </summary>
		/// <param name="serverNode">The server node.</param>
		/// <returns></returns>
		protected virtual bool IsLocal(ServerNode serverNode)
		{
			return serverNode.IsLocal();
		}

		/// <summary>
		/// Returns true if client may send request to any/external server.
		/// </summary>
		/// <returns></returns>
		protected virtual bool AllowBalancing()
		{
			var apiAccountName = GetApiAccountName();
			if (apiAccountName is null)
				return false;
			// Only accounts at depth 0 or 1 may balance across nodes; without an account,
			// balancing is off.
			return apiAccountName.GetHierarchyDepth() <= 1;
		}
		#endregion
		
		#region Tools

		/// <summary>
		/// TryLoadCoreAccount of storage/s9/accounts/:account_name/core
		/// </summary>
		/// <param name="serverCluster">The server cluster.</param>
		/// <param name="accountName">Account name.</param>
		/// <param name="password">Password.</param>
		/// <param name="parameters">Extra options.</param>
		/// <param name="transactionSource">Transaction source.</param>
		/// <param name="identitySource">Identity source.</param>
		public static CoreAccount? TryLoadCoreAccount(ServerNode[] serverCluster, AccountName? accountName, AuthenticationKey? password, PrilanixClientParameters parameters, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
		{
			if (accountName == null || password == null)
				return null;
			// A temporary client with no credentials, used only for this load and disposed
			// afterwards.
			using var api = Create(null, parameters).WithServers(serverCluster);
			return PrilanixClientExtensions.TryLoadCoreAccount(api, accountName, password, transactionSource, identitySource);
		}

		private void OnPrilanixClientConnecting(object? sender, PrilanixQualityEventArgs e)
		{
			EventUtility.Raise(connecting, this, e);
		}

		private bool IsStorage(ServerNode n)
		{
			return GetPrilanixClient().GetFeatures(GetServerNodePath(n).Uri).HasNamespace("/s9/{account}/storage");
		}

		#endregion
	}
}
