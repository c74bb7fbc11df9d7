using GalrozaOne.AzureFileSystem.Helper;
using GalrozaOne.AzureFileSystem.Http;
using GalrozaOne.AzureFileSystem.Resources;
using GalrozaOne.AzureFileSystem.Services;
using GalrozaOne.Cache;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using static GalrozaOne.AzureFileSystem.Helper.HttpClientHelper;
using static GalrozaOne.Utility.ReflectionExtensions;

namespace GalrozaOne.AzureFileSystem.IO.FS9
{
	/// <summary>
	/// Azure specific part of file system
	/// </summary>
	public abstract class AzureFileSystem9<TEntry> : FileSystem9<TEntry>, INetworkingFileSystem9, IProxyFileSystem9, ICredentialFileSystem9, IDisplayInformationFileSystem9, IApiKeysFileSystem
		where TEntry : EntryPath
	{
		/// <summary>
		/// The proxy configuration
		/// </summary>
		private ProxyConfiguration _proxyConfiguration;

		/// <summary>
		/// The retry timeout
		/// </summary>
		private TimeSpan _retryTimeout = 3.mn();

		/// <summary>
		/// Gets or sets the retry timeout (service can be unavailable).
		/// </summary>
		/// <value>
		/// The retry timeout.
		/// </value>
		protected TimeSpan RetryTimeout => _retryTimeout;

		/// <summary>
		/// Sets the retry timeout.
		/// </summary>
		/// <param name="retryTimeout">The retry timeout.</param>
		private void SetRetryTimeout(TimeSpan retryTimeout)
		{
			_retryTimeout = retryTimeout;
		}

		/// <summary>
		/// The API keys getter
		/// </summary>
		private Func<string, string> _apiKeysGetter;

		/// <summary>
		/// The credentials set
		/// </summary>
		private ICredentialsSet _credentialsSet;

		/// <summary>
		/// The message handler
		/// </summary>
		private readonly HttpMessageHandler _messageHandler;

		/// <summary>
		/// The bytes per second
		/// </summary>
		private long? _bytesPerSecond;

		/// <summary>
		/// The user service
		/// </summary>
		private readonly IUserService _userService;

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureFileSystem9{TEntry}"/> class.
		/// </summary>
		/// <param name="messageHandler">The message handler.</param>
		protected AzureFileSystem9(HttpMessageHandler? messageHandler = null)
		{
			// With this constructor no user service is injected, so UserService falls back to one
			// UserGraphService per key.
			_messageHandler = messageHandler;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureFileSystem9{TEntry}"/> class.
		/// </summary>
		/// <param name="userService">The user service.</param>
		protected AzureFileSystem9(IUserService userService)
		{
			// With this constructor no message handler is set, so HttpMessageHandler is null when
			// clients are built.
			_userService = userService;
		}

		/// <summary>
		/// Gets a handler message, used for mocking
		/// </summary>
		protected HttpMessageHandler? HttpMessageHandler => _messageHandler;

		/// <summary>
		/// Gets the bytes per seconds (for performance).
		/// </summary>
		public long? BytesPerSecond { get => _bytesPerSecond; set => _bytesPerSecond = value; }

		/// <summary>
		/// HTTP client to connect to Azure
		/// </summary>
		private readonly ICache<ServiceKey, AzureHttpClient> _azureHttpClients =
			new MemoryCache<ServiceKey, AzureHttpClient>().AsThreadSafe();

		/// <summary>
		/// Gets the azure HTTP client.
		/// </summary>
		/// <param name="serviceKey">The service key (small subset of the path).</param>
		/// <returns></returns>
		private AzureHttpClient GetAzureHttpClient(ServiceKey serviceKey) => new(
				() => GetAuthenticatedHttpClient(
					GetCredentials(serviceKey), GetClientId, GetClientSecretId, _proxyConfiguration, RetryTimeout, HttpMessageHandler),
				CreateAnonymousHttpClient)
		;

		/// <summary>
		/// Creates a disposable anonymous HTTP client.
		/// </summary>
		/// <returns>HTTP client to be disposed</returns>
		protected HttpClient CreateAnonymousHttpClient() =>
			HttpClientHelper.CreateHttpClient(null, _proxyConfiguration, RetryTimeout);

		/// <summary>
		/// Gets an authenticated HTTP client for a given service key.
		/// </summary>
		/// <param name="serviceKey">The service key.</param>
		/// <returns></returns>
		protected AzureHttpClient GetClient(ServiceKey serviceKey)
		{
			// The cache is thread-safe and keyed on protocol and host only, so every path under
			// one account shares a single AzureHttpClient, built on first request.
			return _azureHttpClients.Get(serviceKey, GetAzureHttpClient);
		}

		/// <summary>
		/// The user service cache
		/// </summary>
		private readonly ICache<ServiceKey, UserGraphService> _userServices = new MemoryCache<ServiceKey, UserGraphService>().AsThreadSafe();

		/// <summary>
		/// Gets the user service.
		/// </summary>
		/// <returns></returns>
		protected IUserService UserService(ServiceKey serviceKey)
		{
			// An injected user service is shared by every key and the per-key cache is then never
			// filled; otherwise one UserGraphService is built per key over that key's client.
			return _userService ?? _userServices.Get(serviceKey, key => new UserGraphService(GetClient(key)));
		}

		/// <summary>
		/// Gets the client identifier.
		/// </summary>
		/// <returns></returns>
		private string? GetClientId()
		{
			// Read on every call, so a getter replaced later applies to later token requests; null
			// when no getter has been set.
			return _apiKeysGetter?.Invoke("AzureClientID");
		}

		/// <summary>
		/// Gets the client secret identifier.
		/// </summary>
		/// <returns></returns>
		private string? GetClientSecretId()
		{
			return _apiKeysGetter?.Invoke("AzureSecretID");
		}

		/// <summary>
		/// Gets the connection audit.
		/// </summary>
		public ConnectionAudit ConnectionAudit => ConnectionAudit.Zero;

		/// <summary>
		/// Sets the proxy.
		/// </summary>
		/// <param name="proxyConfiguration">The proxy configuration.</param>
		public void SetProxy(ProxyConfiguration? proxyConfiguration)
		{
			_proxyConfiguration = proxyConfiguration;
		}

		/// <summary>
		/// Sets the timeout.
		/// </summary>
		/// <param name="retryTimeout">The retry timeout (potentially not implemented).</param>
		/// <param name="connectTimeout">The connect timeout.</param>
		/// <param name="readTimeout">The read timeout.</param>
		/// <param name="writeTimeout">The write timeout.</param>
		public void SetTimeout(TimeSpan? retryTimeout = null, TimeSpan? connectTimeout = null, TimeSpan? readTimeout = null, TimeSpan? writeTimeout = null)
		{
			// Only the retry timeout is applied; a null value keeps the current one (3 minutes by
			// default), and connect, read and write timeouts are ignored.
			if (retryTimeout != null)
				SetRetryTimeout(retryTimeout.Value);
		}

		/// <summary>
		/// Sets the MTU.
		/// </summary>
		/// <param name="mtu">The MTU.</param>
		public void SetMtu(int mtu)
		{
		}

		/// <summary>
		/// Determines whether the path depends on a credential.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns><c>true</c> if the path depends on a credential</returns>
		public bool DependsOnCredential(AnyPath path) => true;

		/// <summary>
		/// Sets the credential set.
		/// </summary>
		/// <param name="credentials">The credentials set.</param>
		public virtual void SetCredentials(ICredentialsSet credentials)
		{
			// Cached clients and user services were built against the previous credential set, so
			// both caches are emptied before the new set is stored; the next GetClient or
			// UserService call for a key builds fresh instances.
			_azureHttpClients.Clear();
			_userServices.Clear();
			_credentialsSet = credentials;
		}

		/// <summary>
		/// Sets the credential set.
		/// </summary>
		/// <param name="credentials">The credentials set.</param>
		public virtual void SetCredentialsOnly(ICredentialsSet credentials)
		{
			// Unlike SetCredentials, this keeps both caches, so clients already built for a key
			// stay in use and only later credential lookups see the new set.
			_credentialsSet = credentials;
		}

		/// <summary>
		/// Gets a new credential for the specified path.
		/// The path is used because it may concern an entire service (e.g. "dropbox://")
		/// or more specifically (e.g. "dropbox://User/").
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>
		/// new credential
		/// </returns>
		public ICredential? GetNewCredential(AnyPath path)
		{
			var entryPath = GetEntryPath(path);
			var passwordCredential = GetCredentials(entryPath);
			// No credential stored for this protocol and host means there is nothing to refresh.
			if (passwordCredential == null)
				return null;
			// we refresh it if:
			// • a refresh token is available and expires_on is not specified (unknown expiry date)
			// • expires_on is specified as soon as in 30 days
			if (HttpClientHelper.HasRefreshToken(passwordCredential) && !passwordCredential.ExpiresOn.HasValue ||
				passwordCredential.ExpiresOn.IsExpired(DateTime.UtcNow + 30.days()))
				return HttpClientHelper.RefreshUserToken(passwordCredential, GetClientId, GetClientSecretId, _proxyConfiguration);
			// Null means the current credential is kept as it is.
			return null;
		}

		/// <summary>
		/// Gets credentials with the specified service key.
		/// </summary>
		/// <param name="serviceKey">The service key.</param>
		/// <returns></returns>
		protected PasswordCredential? GetCredentials(ServiceKey serviceKey)
			=> _credentialsSet.GetPasswordCredential(serviceKey.Protocol, serviceKey.Host);

		/// <summary>
		/// Gets the display name and icon.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="preferredIconSize">Size of the preferred icon (will search for closest size).</param>
		/// <param name="identitySource">The identity source.</param>
		/// <param name="cultureInfos">The culture infos.</param>
		/// <returns>Display information.</returns>
		public virtual EntryDisplayInformation? GetDisplayInformation(AnyPath path, int preferredIconSize = 16, IdentitySource? identitySource = null, IEnumerable<CultureInfo>? cultureInfos = null)
		{
			var entryPath = TryParse(path);
			// A one-segment path whose host has a credential under any supported protocol is shown
			// with its own name and the Azure icon.
			if (entryPath.Length == 1 && SupportedProtocols.Select(protocol => _credentialsSet.GetPasswordCredential(protocol, entryPath.Host)).Any(credential => credential != null))
				return new EntryDisplayInformation(entryPath.Name, typeof(ResourcesRoot).GetSiblingResourceBytes("Microsoft_Azure_64x64.png"), "image/png");
			// Anything deeper, or a host that is not a GUID, gets no display information; only a
			// single-segment GUID host reaches the organization lookup below, which returns a name
			// and no icon.
			if (entryPath.Length > 1 || !Guid.TryParse(entryPath.Host, out var _))
				return null;
			// check AAD identity
			return new EntryDisplayInformation(UserService(entryPath).GetOrganization(entryPath.Host).DisplayName, null);
		}

		/// <summary>
		/// Gets the bitmap.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		protected byte[]? GetPngIcon(string name)
		{
			// Known names map to fixed 64x64 files; any other name is looked up as name plus
			// ".png" beside ResourcesRoot.
			return name switch
			{
				"office" => typeof(ResourcesRoot).GetSiblingResourceBytes("Office_64x64.png"),
				"outlook" => typeof(ResourcesRoot).GetSiblingResourceBytes("Outlook_64x64.png"),
				"onedrive" => typeof(ResourcesRoot).GetSiblingResourceBytes("OneDrive_64x64.png"),
				"sharepoint" => typeof(ResourcesRoot).GetSiblingResourceBytes("SharePoint_64x64.png"),
				"sharepoint-sites" => typeof(ResourcesRoot).GetSiblingResourceBytes("SharepointSites_64x64.png"),
				"sharepoint-groups" => typeof(ResourcesRoot).GetSiblingResourceBytes("SharepointGroups_64x64.png"),
				_ => typeof(ResourcesRoot).GetSiblingResourceBytes(name + ".png"),
			};
		}

		/// <summary>
		/// Sets the API keys.
		/// </summary>
		/// <param name="apiKeysGetter">The API keys getter.</param>
		void IApiKeysFileSystem.SetApiKeys(Func<string, string?>? apiKeysGetter)
		{
			// The getter is stored, not invoked here; keys are fetched each time a client or token
			// refresh needs them.
			_apiKeysGetter = apiKeysGetter;
		}

		/// <summary>
		/// The service key
		/// </summary>
		protected sealed class ServiceKey : IEquatable<ServiceKey>
		{
			/// <summary>
			/// The host
			/// </summary>
			public string Host { get; }

			/// <summary>
			/// The protocol
			/// </summary>
			public string Protocol { get; }

			/// <summary>
			/// Initializes a new instance of the <see cref="ServiceKey"/> class.
			/// </summary>
			/// <param name="entryPath">The entry path.</param>
			public ServiceKey(EntryPath entryPath)
			{
				// Only host and protocol are kept, and equality and hashing use just these two, so
				// paths differing below the host map to the same key.
				Host = entryPath.Host;
				Protocol = entryPath.Protocol;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ServiceKey"/> class.
			/// </summary>
			/// <param name="azurePath">The azure path.</param>
			public ServiceKey(IAzurePath azurePath)
			{
				Host = azurePath.Host;
				Protocol = azurePath.Protocol;
			}

			/// <summary>
			/// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
			/// </summary>
			/// <param name="other">The other.</param>
			/// <returns>
			///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
			/// </returns>
			public bool Equals(ServiceKey other) => other != null && Host == other.Host && Protocol == other.Protocol;

			/// <summary>
			/// Determines whether the specified <see cref="object" />, is equal to this instance.
			/// </summary>
			/// <param name="obj">The object to compare with the current instance.</param>
			/// <returns>
			///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
			/// </returns>
			public override bool Equals(object obj) => Equals(obj as ServiceKey);

			/// <summary>
			/// Returns a hash code for this instance.
			/// </summary>
			/// <returns>
			/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
			/// </returns>
			public override int GetHashCode() => Host.GetSafeHashCode() ^ Protocol.GetSafeHashCode();

			/// <summary>
			/// Performs an implicit conversion from <see cref="EntryPath"/> to <see cref="ServiceKey"/>.
			/// </summary>
			/// <param name="entryPath">The entry path.</param>
			/// <returns>
			/// The result of the conversion.
			/// </returns>
			public static implicit operator ServiceKey(EntryPath entryPath) => new(entryPath);
		}
	}
}
