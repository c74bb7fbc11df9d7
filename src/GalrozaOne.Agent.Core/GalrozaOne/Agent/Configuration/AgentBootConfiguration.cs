/*
 * Wraps a configuration stack as the agent's boot settings: account name, stored password or
 * authentication key, server lists, proxy, certificate and log-file switches, each read and
 * written under a fixed key. Credentials and server nodes combine to load the core account, which
 * is cached for five minutes in a cache shared by all instances and kept in the stack's volatile
 * store. The loaded account supplies the server topology, the keyring public key and the data key
 * used to protect and unprotect credentials. An external override of account, password and proxy
 * can be set in memory and is dropped whenever the stack reports a change.
 */
using GalrozaOne.Cache;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Log;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;

namespace GalrozaOne.Agent.Configuration
{
    /// <summary>
    /// Boot configuration.
    /// </summary>
    public class AgentBootConfiguration : ICoreAccountConfiguration, IChangeNotificationConfiguration, INetworkConfiguration, IProxyConfigurationProvider
    {
        /// <summary>
        /// Every setting below is read from and written to this stack, so a value's source and
        /// precedence are decided by the stack, not by this class.
        /// </summary>
        protected readonly ConfigurationStack ConfigurationStack;

        /// <summary>
        /// Both keys are passed together in one lookup for the brand's default server names.
        /// </summary>
        private static readonly string[] DefaultServersKeys = { "Boot.DefaultServers", "Branding.DefaultServers" };

        private static readonly string[] DefaultServerNamesDefault = ["key.vendor.example"];

        private static readonly AccountName? DefaultAccountDefault = null;

        private static readonly SecureString? DefaultPasswordDefault = null;

        private static readonly SecureBytes? DefaultAuthKeyDefault = null;

        public const ISet<string>? ServersOverrideDefault = null;

        public const bool AllowInvalidCertificateDefault = false;

        public const string? LiteralFallbackProxyDefault = "auto";

        /// <summary>
        /// The proxy and the fallback proxy both default to "auto", so the fallback is used only
        /// when the proxy lookup yields null.
        /// </summary>
        public const string? LiteralProxyDefault = "auto";

        public const bool LogFileEnabledDefault = false;

        /// <summary>
        /// Serialises reads of CoreAccount so two threads do not start the same volatile load at
        /// once.
        /// </summary>
        private readonly object _coreAccountSync = new();

        /// <summary>
        /// In-memory account, password and proxy set by SetExternalBootConfiguration; it takes
        /// precedence over stored values until a stack change, an account or proxy write, or a
        /// password migration clears it.
        /// </summary>
        private (AccountName AccountName, SecureString Password, string? Proxy)? _setExternal;

        /// <summary>
        /// Subscribers to stack changes are held weakly, so listening through ChangeNotification
        /// does not keep them alive.
        /// </summary>
        private readonly WeakEvent<ConfigurationStackChangeEventArgs> _configurationChanged = new();

        /// <summary>
        /// Static, so every instance shares it; the key holds account, key and both node lists, so
        /// a change in any of them loads again, and an entry expires after five minutes or on
        /// Reload(true).
        /// </summary>
        private static readonly ICache<(AccountName AccountName, AuthenticationKey AuthenticationKey, ServerNodes CoreNodes, ServerNodes BrandNodes), CoreAccount?> _coreAccountCache = new MemoryCache<(AccountName AccountName, AuthenticationKey AuthenticationKey, ServerNodes CoreNodes, ServerNodes BrandNodes), CoreAccount?>(5.Minutes());

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentBootConfiguration"/> class.
        /// </summary>
        /// <param name="configurationStack">The configuration stack.</param>
        public AgentBootConfiguration(ConfigurationStack configurationStack)
        {
            ConfigurationStack = configurationStack;
            // Subscribing here makes later stack changes reach ChangeNotification subscribers and
            // clear the external override.
            ForwardChangedNotification();
        }

        private void ForwardChangedNotification()
        {
            ConfigurationStack.ChangedNotification += ConfigurationStackOnChangedNotification;
        }

        private ConfigurationSourcedValue<string[]> GetDefaultServerNames(ConfigurationGetFlags flags)
            => ConfigurationStack.Get(DefaultServersKeys, DefaultServerNamesDefault, flags);

        private string[] DefaultServerNames
            => GetDefaultServerNames(ConfigurationGetFlags.None).Value;

        private ConfigurationSourcedValue<AccountName> GetDefaultAccount(ConfigurationGetFlags flags)
            => ConfigurationStack.Get<AccountName>("Account", DefaultAccountDefault, flags);

        private AccountName DefaultAccount
            => GetDefaultAccount(ConfigurationGetFlags.None).Value;

        private void SetDefaultAccount(AccountName value)
            => ConfigurationStack.Set("Account", value);

        private ConfigurationSourcedValue<SecureString> GetDefaultPassword(ConfigurationGetFlags flags)
            => ConfigurationStack.Get("ProtectedPassword", DefaultPasswordDefault, flags);

        private SecureString DefaultPassword
            => GetDefaultPassword(ConfigurationGetFlags.None).Value;

        private void SetDefaultPassword(SecureString value)
            => ConfigurationStack.Set("ProtectedPassword", value);

        /// <summary>
        /// The plain-text "Password" key is read only to migrate it into "ProtectedPassword"; see
        /// LegacyPassword.
        /// </summary>
        private ConfigurationSourcedValue<string?> GetLegacyPassword(ConfigurationGetFlags flags)
            => ConfigurationStack.Get<string?>("Password", null, flags);

        private string? LiteralPassword => GetLegacyPassword(ConfigurationGetFlags.None).Value;

        private void SetLegacyPassword(string? value)
            => ConfigurationStack.Set("Password", value);

        private ConfigurationSourcedValue<SecureBytes?> GetDefaultAuthKey(ConfigurationGetFlags flags)
            => ConfigurationStack.Get("ProtectedAuthKey", DefaultAuthKeyDefault, flags);

        private SecureBytes? DefaultAuthKey => GetDefaultAuthKey(ConfigurationGetFlags.None).Value;

        private void SetDefaultAuthKey(SecureBytes? value)
            => ConfigurationStack.Set("ProtectedAuthKey", value);

        public ConfigurationSourcedValue<ISet<string>?> GetServersOverride(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get<ISet<string>>("Configuration.Servers", ServersOverrideDefault, flags);

        public ISet<string>? ServersOverride
        {
            get => GetServersOverride().Value;
            set => ConfigurationStack.Set("Configuration.Servers", value);
        }

        public ConfigurationSourcedValue<string?> GetLiteralProxy(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Network.Proxy", LiteralProxyDefault, flags);

        public string? LiteralProxy
        {
            get => GetLiteralProxy().Value;
            set => ConfigurationStack.Set("Network.Proxy", value);
        }

        public ConfigurationSourcedValue<bool> GetAllowInvalidCertificate(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Network.AllowInvalidCertificate", AllowInvalidCertificateDefault, flags);

        public bool AllowInvalidCertificate
        {
            get => GetAllowInvalidCertificate().Value;
            set => ConfigurationStack.Set("Network.AllowInvalidCertificate", value);
        }
        public ConfigurationSourcedValue<string?> GetLiteralFallbackProxy(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Network.FallbackProxy", LiteralFallbackProxyDefault, flags);

        public string? LiteralFallbackProxy
        {
            get => GetLiteralFallbackProxy().Value;
            set => ConfigurationStack.Set("Network.FallbackProxy", value);
        }

        public ConfigurationSourcedValue<bool> GetLogFileEnabled(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.LogFileEnabled", LogFileEnabledDefault, flags);

        public bool LogFileEnabled
        {
            get => GetLogFileEnabled().Value;
            set => ConfigurationStack.Set("Configuration.LogFileEnabled", value);
        }

        private ServerNodes? ServersOverrideNodes
        {
            get
            {
                // An absent or empty override gives null rather than an empty node list; for
                // example {"a.example"} gives one node, while an empty set gives null.
                return ServersOverride?.Select(ServerNode.FromServerName).ToImmutableArray() is not { Length: > 0 } overrideArray ? null : new ServerNodes(overrideArray);
            }
        }

        /// <summary>
        /// Each configured name can expand into several nodes through ServerNode.FromServerNames,
        /// so the node count can exceed the name count.
        /// </summary>
        public ServerNodes BrandNodes => new(DefaultServerNames.SelectMany(ServerNode.FromServerNames));

        /// <summary>
        /// Reading this loads CoreAccount and resolves its topology on every access.
        /// </summary>
        private ServerNodes BrandOrDefaultConfiguredServerNodes => CoreAccountServerNodes ?? BrandNodes;

        /// <summary>
        /// Reading this may trigger a full core account load over the network.
        /// </summary>
        public bool IsAccountConfigured => CoreAccount != null;

        public AccountName UnconfirmedAccount
        {
            // An external account wins over the stored "Account" value.
            get => _setExternal?.AccountName ?? DefaultAccount;
            set
            {
                SetDefaultAccount(value);
                // Reloading right after the write makes the new account visible to the next read;
                // the external override is dropped so it no longer hides the new name.
                ConfigurationStack.Reload();
                _setExternal = null;
            }
        }

        public SecureString? LegacyPassword
        {
            get
            {
                // Order: external password, then "ProtectedPassword", then the plain "Password"
                // key.
                var password = _setExternal?.Password ?? DefaultPassword;
                if (password != null)
                    return password;
                // A plain-text password is found only on the last path; it is moved into the
                // protected key and the plain key is cleared, so this getter can write to the
                // stack.
                password = LiteralPassword.ToSecureString();
                if (password == null)
                    return null;
                SetLegacyPasswordNow(password);
                return password;
            }
        }

        /// <summary>
        /// Stores the password protected, clears the plain key and drops the external override;
        /// AuthenticationKey's setter also calls it with null to clear the password.
        /// </summary>
        private void SetLegacyPasswordNow(SecureString value)
        {
            SetDefaultPassword(value);
            SetLegacyPassword(null);
            _setExternal = null;
        }

        public AuthenticationKey? AuthenticationKey
        {
            // A stored authentication key comes first; without one the password, through
            // LegacyPassword and its migration, is converted to a key.
            get => (AuthenticationKey?)DefaultAuthKey ?? (AuthenticationKey?)LegacyPassword;
            set
            {
                // Null clears both the stored key and the stored password.
                if (value is null)
                {
                    SetDefaultAuthKey(null);
                    SetLegacyPasswordNow(null!);
                    return;
                }
                // Realm "AuthKey" keeps only the key bytes and clears the password; realm
                // "Password" keeps only the password; any other realm leaves both untouched.
                switch (value.Realm)
                {
                    case "AuthKey":
                        SetDefaultAuthKey(new SecureBytes(value.Password));
                        SetLegacyPasswordNow(null!);
                        break;

                    case "Password":
                        SetDefaultAuthKey(null);
                        SetLegacyPasswordNow(value.AsSecureString);
                        break;
                }
            }
        }

        public ProxyDescription ProxyDescription
        {
            // A non-null external proxy wins; otherwise the stored proxy literal is used, falling
            // back to the fallback literal when it is null.
            get => (_setExternal?.Proxy) is null ? ProxyDescription.FromLiteral(LiteralProxy ?? LiteralFallbackProxy) : ProxyDescription.FromLiteral(_setExternal?.Proxy);
            set
            {
                // Writing the literal also drops the external override, so the external proxy no
                // longer shadows what was just stored.
                LiteralProxy = value.ToLiteral();
                _setExternal = null;
            }
        }

        public CoreAccount? CoreAccount
        {
            get
            {
                // The stack's volatile store under "CoreAccount" calls LoadCoreAccount to supply
                // the value; the lock keeps concurrent readers from loading in parallel.
                lock (_coreAccountSync)
                    return ConfigurationStack.GetVolatile(LoadCoreAccount, "CoreAccount");
            }
        }

        /// <summary>
        /// Without an account this still returns the override or brand nodes, never null in
        /// practice, since LoadCoreAccountServerNodes always ends with BrandNodes.
        /// </summary>
        public ServerNodes? CoreAccountServerNodes => LoadCoreAccountServerNodes(CoreAccount);

        /// <summary>
        /// Real time creation of a Prilanix Client
        /// </summary>
        public PrilanixApi9Client CreatePrilanixApi9Client(IServiceProvider? localApiServiceProvider = null, bool throwWhenNotSupported = false)
            => PrilanixApi9Client.Create(CoreAccount, CoreAccountServerNodes, PrilanixClientParameters, localApiServiceProvider, throwWhenNotSupported);

        /// <summary>
        /// Gets the server nodes for the given account.
        /// </summary>
        /// <remarks>
        /// There is a special case, when <paramref name="account"/> is <c>null</c>: it means "Offline mode", and we just return default/recommended
        /// </remarks>
        private ServerNodes? LoadCoreAccountServerNodes(CoreAccount? account)
        {
            // With an account, the topology lookup uses brand nodes as the base and the override
            // as an extra input; if it yields null, the override and then the brand nodes are
            // used.
            ServerNodes? serverNodes = null;
            if (account != null)
                serverNodes = AccountTopology.GetServers(account.AccountName, account, BrandNodes, PrilanixClientParameters, ServersOverrideNodes);
            serverNodes ??= ServersOverrideNodes ?? BrandNodes;
            return serverNodes;
        }

        public PublicKeyAlgorithm? AccountPublicKey => ConfigurationStack.GetVolatile(() =>
        {
            // No account means no keyring to read, so the public key stays null.
            var coreAccount = CoreAccount;
            if (coreAccount == null)
                return null;
            Log9.WriteDebug("Loading public keyring from: ");
            foreach (var serverNode in BrandOrDefaultConfiguredServerNodes)
                Log9.WriteDebug($"Server node: {serverNode}");
            // The client is created without an account and aimed at the account's nodes, or the
            // brand nodes when none resolve.
            using var api = PrilanixApi9Client.Create(null, PrilanixClientParameters)
                .WithServers(BrandOrDefaultConfiguredServerNodes);
            // The keyring file system is opened for the account's name, and the public keyring is
            // read from it.
            using var keyringFileSystem = api.TryOpenFileSystem<IKeyringsPrilanixApi9>(coreAccount.AccountName);
            return KeyringsPair.TryLoadPublicKeyring(keyringFileSystem)?.PublicKey;
        }, "AccountPublicKeyring");

        /// <summary>
        /// Proxy configuration.
        /// </summary>
        public ProxyConfiguration ProxyConfiguration => ProxyDescription;

        /// <summary>
        /// A new parameter object is built on each access from the current proxy and certificate
        /// settings, so later setting changes are picked up.
        /// </summary>
        public PrilanixClientParameters PrilanixClientParameters => new()
        {
            ProxyConfiguration = ProxyConfiguration,
            AllowInvalidCertificate = AllowInvalidCertificate
        };

        public WeakEvent<ConfigurationStackChangeEventArgs> ChangeNotification => _configurationChanged;

        /// <summary>
        /// Loads now, to catch possible propagation exceptions
        /// </summary>
        public void LoadNow()
        {
            // Reading one key forces the stack to load now, so errors from its sources surface
            // here rather than at first use.
            ConfigurationStack.Get<string?>("Account", null);
        }

        /// <summary>
        /// Sets the external boot configuration.
        /// </summary>
        public void SetExternalBootConfiguration(AccountName accountName, SecureString password, string? proxy)
        {
            // Held only in memory; it lasts until the next stack change, account or proxy write,
            // or password migration.
            _setExternal = (accountName, password, proxy);
        }

        private void ConfigurationStackOnChangedNotification(object? sender, ConfigurationStackChangeEventArgs e)
        {
            // Subscribers are told first, then the external override is dropped so later reads
            // reflect the stack.
            ChangeNotification.Raise(this, e);
            _setExternal = null;
        }

        public void Reload(bool reloadAccounts = false)
        {
            ConfigurationStack.Reload();
            if (reloadAccounts)
            {
                // Clearing the shared account cache forces the next account read to contact the
                // servers again, for every instance.
                _coreAccountCache.Clear();
            }
        }

        /// <summary>
        /// Internal method to load the core account (server topology) that is needed for identification.
        /// </summary>
        private CoreAccount? LoadCoreAccount()
        {
            // With no account name configured the agent stays in offline mode and the account is
            // null.
            var accountName = UnconfirmedAccount;
            if (accountName is null)
            {
                return null;
            }

            // Try with an auth key first, and if it doesn't work, try a password.
            return LoadCoreAccount(accountName, () => AuthenticationKey) ?? LoadCoreAccount(accountName, GetLegacyAuthenticationKey);
        }

        /// <summary>
        /// Gets the core account.
        /// </summary>
        public CoreAccount? GetCoreAccount(AccountName accountName, AuthenticationKey authenticationKey)
        {
            // Goes through the shared cache, so repeating the same name, key and nodes within five
            // minutes reuses the earlier result.
            return LoadCoreAccount(accountName, () => authenticationKey);
        }

        /// <summary>
        /// Sets the agent up with an account and its password (the setup page, once the account checked): both are
        /// saved as the agent's account, which is then loaded again.
        /// </summary>
        /// <returns><c>true</c> when the agent now has its account.</returns>
        public bool TrySetupAccountWithPassword(AccountName accountName, string password)
        {
            // the key first: the account is loaded as soon as it is named
            AuthenticationKey = (AuthenticationKey)password.ToSecureString();
            // Setting the account reloads the stack and drops any external override.
            UnconfirmedAccount = accountName;
            // Clears the shared cache so an earlier failed lookup for this account and key is not
            // reused.
            Reload(true);
            // Reading this performs the account load with the credentials just stored.
            return IsAccountConfigured;
        }

        /// <summary>
        /// Internal method to load the core account (server topology) that is needed for identification (given a certain account name and authkey).
        /// </summary>
        private CoreAccount? LoadCoreAccount(AccountName accountName, Func<AuthenticationKey> authenticationKeyGetter)
        {
            try
            {
                // The getter runs inside the try, so a CryptographicException thrown while
                // unprotecting stored credentials is also caught.
                AuthenticationKey authenticationKey = authenticationKeyGetter();
                // The tuple order is account, key, brand nodes, override nodes; the four-argument
                // overload below receives them in that order.
                return _coreAccountCache.Get((accountName, authenticationKey, BrandNodes, ServersOverrideNodes!), LoadCoreAccount);
            }
            catch (CryptographicException) { /* we had a failure, try a different set of credentials or just go idle mode */}
            return null;
        }

        /// <summary>
        /// Internal method to load the core account (server topology) that is needed for identification (given a certain account name and authkey).
        /// </summary>
        private CoreAccount? LoadCoreAccount(AccountName accountName, AuthenticationKey authenticationKey, ServerNodes coreNodes, ServerNodes brandNodes)
        {
            Log9.WriteDebug($"Loading core account for {accountName}");
            // The account's full name and key form the credentials for both the topology lookup
            // and the account client.
            var credentialsSet = new CoreAuthenticationKey(accountName.FullName, authenticationKey);
            var serverNodes = AccountTopology.GetServers(accountName, credentialsSet, coreNodes, PrilanixClientParameters, brandNodes);
            // The returned account has the resolved topology attached, so later reads of its nodes
            // reuse the nodes this load used.
            using var client = PrilanixApi9Client.Create(null!, serverNodes, PrilanixClientParameters);
            using var accountClient = client.WithCredentialsSet(credentialsSet);
            var coreAccount = accountClient.TryLoadCoreAccount(accountName, authenticationKey);
            return coreAccount?.WithServerNodes(serverNodes);
        }

        /// <summary>
        /// Unprotects the specified credentials.
        /// </summary>
        public NetworkCredential Unprotect(ProtectedNetworkCredential protectedNetworkCredential)
        {
            // Unprotect(byte[]) below is passed as the callback that turns the protected password
            // bytes back into a SecureString.
            return protectedNetworkCredential.GetNetworkCredential(Unprotect);
        }

        public SecureString? Unprotect(byte[] protectedData)
        {
            // With no core account, null is passed as the data key.
            return Utility.StringProtectionExtensions.Unprotect(protectedData, null, CoreAccount?.DataKey);
        }
        public ProtectedNetworkCredential Protect(NetworkCredential networkCredential)
        {
            // Only the password is protected; user name and domain are copied as they are.
            return new(networkCredential.UserName, new(Protect(networkCredential.SecurePassword)), networkCredential.Domain);
        }

        private byte[] Protect(SecureString plainText)
        {
            // Uses protection level CurrentUserOrMachine plus the account data key when an account
            // is loaded.
            return plainText.ProtectToBytes(DataProtectionLevel.CurrentUserOrMachine, CoreAccount?.DataKey);
        }

        /// <summary>
        /// Checks the data key to make sure it matches the account within the configuration.
        /// This is to fix corrupted data, when the account is set, without changing the keyrings.
        /// </summary>
        public void CheckDataKey()
        {
            // Without a core account there is no keyring to open.
            if (CoreAccount == null)
                return;
            // The client carries the current account and its nodes; the keyring file system is
            // opened with no explicit account name and disposed at the end of the method.
            using var api = CreatePrilanixApi9Client();
            using var keyFileSystem = api.TryOpenFileSystem<IKeyringsPrilanixApi9>();
        }

        private AuthenticationKey? GetLegacyAuthenticationKey()
        {
            // Used as the second attempt in LoadCoreAccount, after the stored authentication key.
            return (AuthenticationKey?)LegacyPassword;
        }

        private CoreAccount? LoadCoreAccount((AccountName AccountName, AuthenticationKey AuthenticationKey, ServerNodes CoreNodes, ServerNodes BrandNodes) key)
        {
            // Adapter so the cache can call the four-argument loader with its tuple key.
            return LoadCoreAccount(key.AccountName, key.AuthenticationKey, key.CoreNodes, key.BrandNodes);
        }
    }
}
