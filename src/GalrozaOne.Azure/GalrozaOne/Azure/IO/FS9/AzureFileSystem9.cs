using GalrozaOne.Azure.Helper;
using GalrozaOne.Azure.Http;
using GalrozaOne.Azure.Models;
using GalrozaOne.Azure.Resources;
using GalrozaOne.Azure.Services;
using GalrozaOne.Azure.Services.Storage;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Utility.Application;

namespace GalrozaOne.Azure.IO.FS9
{
    /// <summary>
    /// Azure top FS class
    /// </summary>
    /// <typeparam name="TEntry">type of entry</typeparam>
    /// <seealso cref="GalrozaOne.IO.FS9.FileSystem9{TEntry}" />
    /// <seealso cref="GalrozaOne.IO.FS9.INetworkingFileSystem9" />
    /// <seealso cref="GalrozaOne.IO.FS9.ICredentialFileSystem9" />
    /// <seealso cref="GalrozaOne.IO.FS9.IConfigurableFileSystem9{System.Object}" />
    public abstract class AzureFileSystem9<TEntry> : FileSystem9<TEntry>, INetworkingFileSystem9, IProxyFileSystem9, ICredentialFileSystem9, IDisplayInformationFileSystem9, IApiKeysFileSystem
        where TEntry : EntryPath
    {
        /// <summary>
        /// The proxy configuration
        /// </summary>
        private ProxyConfiguration proxyConfiguration;
        /// <summary>
        /// API key delegate
        /// </summary>
        private Func<string, string> apiKeys;
        /// <summary>
        /// The credentials
        /// </summary>
        private ICredentialsSet credentials;
        /// <summary>
        /// The retry timeout
        /// </summary>
        private TimeSpan retryTimeout = 3.Minutes();

        /// <summary>
        /// The HTTP message handler
        /// </summary>
        private readonly HttpMessageHandler httpMessageHandler;

        /// <summary>
        /// The bandwidth limit
        /// </summary>
        private long? bytesPerSecond;

        /// <summary>
        /// The cache
        /// </summary>
        private readonly ICache<ServiceKey, AzureHttpClient> cache = CacheFactory.AsThreadSafe(new MemoryCache<ServiceKey, AzureHttpClient>());
        /// <summary>
        /// The service principal cache
        /// </summary>
        private readonly ICache<ServiceKey, UserGraphService> userServiceCache = CacheFactory.AsThreadSafe(new MemoryCache<ServiceKey, UserGraphService>());
        /// <summary>
        /// The user service
        /// </summary>
        private readonly IUserService userService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureFileSystem9{TEntry}" /> class.
        /// </summary>
        /// <param name="messageHandler">The message handler.</param>
        protected AzureFileSystem9(HttpMessageHandler messageHandler = null)
        {
            // A null handler lets the HTTP helpers fall back to their default handler; a custom
            // one can intercept requests.
            httpMessageHandler = messageHandler;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureFileSystem9{TEntry}" /> class.
        /// </summary>
        /// <param name="userService">The user service.</param>
        protected AzureFileSystem9(IUserService userService)
        {
            // This constructor leaves the message handler null, so clients use the default
            // handler.
            this.userService = userService;
        }

        /// <summary>
        /// Gets the retry timeout.
        /// </summary>
        protected TimeSpan RetryTimeout => retryTimeout;

        /// <summary>
        /// Sets the retry timeout.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetRetryTimeout(TimeSpan value) => retryTimeout = value;

        /// <summary>
        /// Gets the HTTP message handler.
        /// </summary>
        protected HttpMessageHandler HttpMessageHandler => httpMessageHandler;

        /// <summary>
        /// Gets or sets the bandwidth limit.
        /// </summary>
        /// <value>The bytes per second.</value>
        public long? BytesPerSecond { get => bytesPerSecond; set => bytesPerSecond = value; }

        #region REST
        /// <summary>
        /// Creates the service.
        /// </summary>
        /// <param name="serviceKey">The service key.</param>
        /// <returns>azure service</returns>
        private AzureHttpClient CreateService(ServiceKey serviceKey) => new(() =>
        {
            // This runs inside the factory passed to AzureHttpClient, so credentials are looked up
            // when the client needs them, not when the cache entry is added.
            var credential = GetCredentials(serviceKey);
            // The API keys are passed as delegates, so they are read when the client is built
            // rather than when this service entry is created. A later SetApiKeys call therefore
            // still applies to clients that have not been created yet. A missing key provider
            // yields null keys instead of throwing.
            return credential.GetAuthenticatedHttpClient(() => this.apiKeys?.Invoke("AzureClientID"), () => this.apiKeys?.Invoke("AzureSecretID"), proxyConfiguration, RetryTimeout, HttpMessageHandler);
        }, CreateAnonymousHttpClient);

        /// <summary>
        /// Creates the anonymous HTTP client.
        /// </summary>
        /// <returns>anonymous HTTP client</returns>
        protected HttpClient CreateAnonymousHttpClient() => HttpClientHelper.CreateHttpClient(null, proxyConfiguration, RetryTimeout);

        /// <summary>
        /// Gets access to any service from a root
        /// </summary>
        /// <param name="serviceKey">The service key.</param>
        /// <returns></returns>
        protected AzureHttpClient GetClient(ServiceKey serviceKey)
            => cache.Get(serviceKey, CreateService);
        #endregion

        /// <summary>
        /// Gets the user service.
        /// </summary>
        /// <param name="serviceKey">The service key.</param>
        /// <returns>user service</returns>
        [DebuggerStepThrough]
        protected IUserService UserService(ServiceKey serviceKey)
        {
            // An injected user service, as given to the second constructor, takes precedence over
            // the per-key cache for every key.
            if (userService != null)
                return userService;
            // One user service per tenant and protocol is cached and built on that key's cached
            // client. This cache is wrapped as thread safe, like the client cache.
            return userServiceCache.Get(serviceKey, k => new(GetClient(k)));
        }

        /// <summary>
        /// Gets the connection audit.
        /// </summary>
        /// <value>The connection audit.</value>
        public ConnectionAudit ConnectionAudit => ConnectionAudit.Zero;

        /// <summary>
        /// Sets the proxy configuration.
        /// </summary>
        /// <param name="proxyConfiguration">The proxy configuration.</param>
        public void SetProxy(ProxyConfiguration proxyConfiguration) =>
            this.proxyConfiguration = proxyConfiguration;

        /// <summary>
        /// Sets the timeout for networking operations.
        /// </summary>
        /// <param name="retryTimeout">The retry timeout.</param>
        /// <param name="connectTimeout">The connect timeout.</param>
        /// <param name="readTimeout">Reading timeout.</param>
        /// <param name="writeTimeout">Writing timeout.</param>
        public void SetTimeout(TimeSpan? retryTimeout = null, TimeSpan? connectTimeout = null, TimeSpan? readTimeout = null, TimeSpan? writeTimeout = null)
        {
            // Only the retry timeout is used; connect, read and write timeouts are accepted and
            // ignored. Clients already cached keep the value they were built with.
            if (retryTimeout.HasValue)
                SetRetryTimeout(retryTimeout.Value);
        }

        /// <summary>
        /// TRUE if the path uses a credential.
        /// </summary>
        /// <param name="path">The path.</param>
        public bool DependsOnCredential(AnyPath path) => true;

        /// <summary>
        /// Sets the credential.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        public virtual void SetCredentials(ICredentialsSet credentials)
        {
            // Cached clients and user services were built from the previous credentials, so both
            // caches are emptied before the new set is stored. Without this, GetClient would keep
            // returning clients authenticated for the old account.
            cache.Clear();
            // This cache holds services that wrap clients from the first cache, so it must be
            // cleared together with it to avoid keeping a stale client alive.
            userServiceCache.Clear();
            // Stored after clearing, so any client created from now on reads the new set through
            // GetCredentials.
            this.credentials = credentials;
        }

        /// <summary>
        /// Sets the credential.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <remarks>
        /// This method only sets the data
        /// </remarks>
        public virtual void SetCredentialsOnly(ICredentialsSet credentials) =>
            this.credentials = credentials;

        /// <summary>
        /// Gets a new, refresh copy of credentials.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// Refreshed credential if available
        /// </returns>
        public ICredential GetNewCredential(AnyPath path)
        {
            // Resolves the tenant, meaning its protocol and host, whose credential is to be
            // refreshed.
            var entryPath = GetEntryPath(path);
            var serviceKey = new ServiceKey(entryPath);
            var credential = GetCredentials(serviceKey);
            // With no credential for this protocol and host, there is nothing to refresh.
            if (credential == null)
                return null;
            // && binds tighter than ||, so a refresh happens when a user credential has no expiry
            // at all, or when any credential expires within the next 30 days. For example, a token
            // ending in 10 days is refreshed now rather than at the last moment.
            if (credential.GetHttpClientFactory().IsUser() && credential.ExpiresOn == null ||
                credential.ExpiresOn.IsExpired(DateTime.UtcNow + 30.Days()))
                return credential.RefreshUserToken(() => apiKeys?.Invoke("AzureClientID"), proxyConfiguration, null);
            // Null means the current credential is still good enough and the caller keeps it.
            return null;
        }

        /// <summary>
        /// Gets the credentials for the specified service key.
        /// </summary>
        /// <param name="serviceKey">The service key.</param>
        /// <returns>credentials</returns>
        protected PasswordCredential GetCredentials(ServiceKey serviceKey) =>
             credentials.GetPasswordCredential(serviceKey.Protocol, serviceKey.Host);

        /// <summary>
        /// Gets a display information.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="preferredIconSize">Size of the preferred icon. If the icon can be displayed with multiple size, this parameter gives a hint about what dimensions should be returned. -1 means unknown.</param>
        /// <param name="identitySource">identity source</param>
        /// <param name="cultureInfos">The culture infos in preferred order. Can be NULL.</param>
        /// <returns>
        /// The image.
        /// </returns>
        public virtual EntryDisplayInformation GetDisplayInformation(AnyPath path, int preferredIconSize = 16, IdentitySource identitySource = null, IEnumerable<CultureInfo> cultureInfos = null)
        {
            // TryParse is used here, so an unrecognized path is expected to come back usable
            // rather than throw.
            var entryPath = TryParse(path);
            // A one-segment path is a tenant root. It gets the Azure icon only when some supported
            // protocol has a credential for that host.
            if (entryPath.Length == 1)
                // actually just a section name, had to return it to add azure source
                if (SupportedProtocols.Select(protocol =>
                       this.credentials.GetPasswordCredential(protocol, entryPath.Host)).Any(o => o != null))
                    return new EntryDisplayInformation(entryPath.Name,
                    typeof(ResourcesRoot).GetSiblingResourceBytes("Microsoft_Azure_64x64.png"), "image/png");
            // try to get more information
            if (entryPath.Length > 1 || !Guid.TryParse(entryPath.Host, out _))
                return null;
            // Only reached for a root whose host parses as a GUID, treated as a tenant id; the
            // organization's display name replaces the id. This makes a remote call through the
            // user service.
            var organization = UserService(entryPath).GetOrganization(entryPath.Host);
            return new EntryDisplayInformation(organization.DisplayName, null);
        }

        /// <summary>
        /// Gets the PNG icon.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>bitmap</returns>
        protected byte[] GetPngIcon(string name)
        {
            // Known section names map to bundled icons. Any other name is looked up as
            // "<name>.png" next to ResourcesRoot.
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
        /// Explicit implementation, so keys can only be set through the interface.
        /// </summary>
        void IApiKeysFileSystem.SetApiKeys(Func<string, string> value) => apiKeys = value;

        /// <summary>
        /// Azure service root
        /// </summary>
        protected sealed class ServiceKey : IEquatable<ServiceKey>
        {
            /// <summary>
            /// The host
            /// </summary>
            private readonly string host;
            /// <summary>
            /// The protocol
            /// </summary>
            private readonly string protocol;

            /// <summary>
            /// Initializes a new instance of the <see cref="ServiceKey"/> class.
            /// </summary>
            /// <param name="entryPath">The entry path.</param>
            public ServiceKey(EntryPath entryPath)
            {
                // Only host and protocol are kept. All paths under one tenant share a single key,
                // and so share one cached client.
                host = entryPath.Host;
                protocol = entryPath.Protocol;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ServiceKey"/> class.
            /// </summary>
            /// <param name="azurePath">The azure path.</param>
            public ServiceKey(IAzurePath azurePath)
            {
                // Builds the same key as the EntryPath constructor, so both path types reach the
                // same cached client.
                host = azurePath.Host;
                protocol = azurePath.Protocol;
            }

            /// <summary>
            /// Gets the host.
            /// </summary>
            public string Host => host;

            /// <summary>
            /// Gets the protocol.
            /// </summary>
            public string Protocol => protocol;

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to this instance.
            /// </summary>
            /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public bool Equals(ServiceKey other)
            {
                if (other == null)
                    return false;
                // Host and protocol are compared with ordinal, case-sensitive string equality, so
                // hosts that differ only in case are separate cache keys.
                if (Host != other.Host)
                    return false;
                return Protocol == other.Protocol;
            }

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to this instance.
            /// </summary>
            /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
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
            public override int GetHashCode()
            {
                // Uses the same two fields as Equals, so equal keys hash equally.
                return Host.GetSafeHashCode() ^ Protocol.GetSafeHashCode();
            }

            /// <summary>
            /// Performs an implicit conversion from <see cref="EntryPath"/> to <see cref="ServiceKey"/>.
            /// </summary>
            /// <param name="entryPath">The entry path.</param>
            /// <returns>service key</returns>
            public static implicit operator ServiceKey(EntryPath entryPath) => new(entryPath);
        }
    }
}
