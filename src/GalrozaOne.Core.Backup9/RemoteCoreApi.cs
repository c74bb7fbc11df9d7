/*
 * Implements the v9 core API against remote server nodes, using a client built from the core
 * account, its server nodes and the client parameters. Most public members hand off to a private
 * method marked as an execution point, and that method does the work. The work covers listing
 * servers, sending email and SMS with branding defaults, and keeping JWT tokens as JSON files in a
 * replicated keyring file system. Account status lookups go through a two-minute memory cache
 * keyed by a root account and filled by one administration call that returns all its descendants.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GalrozaOne.Backup.Api;
using GalrozaOne.Cache;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Remoting.CoreApi;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Core.Strategy;
using GalrozaOne.Core.Utility;
using GalrozaOne.IO.FS9;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Email;
using GalrozaOne.Net.Sms;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Secret;
using GalrozaOne.Serialization;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;

/// <summary>
/// Remote core API v9.
/// </summary>
/// <seealso cref="GalrozaOne.Core.Remoting.CoreApi.CoreApi9" />
[CoreApiExceptionWrapper]
sealed class RemoteCoreApi : CoreApi9, ILocalCoreApi9
{
    private readonly ISerializer _serializer = Serializer.CreateGalrozaOneJsonDataContractSerializer();
    /// <summary>
    /// Both one-hour lifetimes reach the base class only through the overridden properties below.
    /// </summary>
    private readonly TimeSpan _fileSystemsCacheLifeTime = UnitsUtility.Hours(1);
    private readonly TimeSpan _serverNodesCacheLifeTime = UnitsUtility.Hours(1);
    /// <summary>
    /// Each entry maps one root account name to the states of its descendants, so a single remote
    /// call answers status queries for any account under that root for two minutes.
    /// </summary>
    private readonly ICache<AccountName?, IDictionary<AccountName, AccountState>> _accountCache = CacheFactory.CreateLockedMemoryCache<AccountName?, IDictionary<AccountName, AccountState>>(TimeSpan.FromMinutes(2));
    /// <summary>
    /// Container in the keyring file system where each token is stored as a file named after its
    /// authorization ID plus ".json".
    /// </summary>
    private readonly EntryPath _tokenTypeContainer = EntryPathExtensions.RP("token[S]");
    private readonly PrilanixClientParameters _prilanixClientParameters;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteCoreApi"/> class.
    /// </summary>
    public RemoteCoreApi(PrilanixClientParameters prilanixClientParameters,
        TransferSessionsProvider transferSessionsProvider,
        INetworkConfiguration networkConfiguration,
        ICoreAccountConfiguration coreAccountConfiguration,
        IStrategiesConfigurationSources strategiesConfigurationSources,
        BrandingConfiguration brandingConfiguration,
        PresentationConfiguration presentationConfiguration,
        AccessControlConfiguration accessControlConfiguration,
        AccountConfiguration accountConfiguration,
        ConfigurationStack configurationStack,
        IOneFactory oneFactory)
        : base(networkConfiguration, coreAccountConfiguration, strategiesConfigurationSources, brandingConfiguration, presentationConfiguration, accessControlConfiguration, accountConfiguration, transferSessionsProvider, configurationStack, oneFactory)
    {
        _prilanixClientParameters = prilanixClientParameters;
    }

    /// <summary>
    /// Gets the prilanix client parameters.
    /// </summary>
    /// <value>
    /// The prilanix client parameters.
    /// </value>
    protected override PrilanixClientParameters PrilanixClientParameters => _prilanixClientParameters;
    /// <summary>
    /// Gets the cache life time.
    /// </summary>
    /// <value>
    /// The cache life time.
    /// </value>
    protected override TimeSpan FileSystemsCacheLifeTime => _fileSystemsCacheLifeTime;
    /// <summary>
    /// Gets the cache life time.
    /// </summary>
    /// <value>
    /// The cache life time.
    /// </value>
    protected override TimeSpan ServerNodesCacheFileTime => _serverNodesCacheLifeTime;

    /// <summary>
    /// Gets the nodes.
    /// </summary>
    /// <returns></returns>
    public IReadOnlyList<ServerNode> GetServers()
    {
        return InternalGetServers();
    }

    [ExecutionPoint]
    private IReadOnlyList<ServerNode> InternalGetServers()
    {
        // Returns the base class's server node list unchanged.
        return CoreAccountServerNodes;
    }

    /// <summary>
    /// Sends an email.
    /// </summary>
    /// <param name="email">The email.</param>
    public void SendEmail(Email email)
    {
        InternalSendEmail(email);
    }

    [ExecutionPoint]
    private void InternalSendEmail(Email email)
    {
        // The client is disposed when the method returns, after the send below.
        using var client = PrilanixApi9Client.Create(CoreAccount, CoreAccountServerNodes, PrilanixClientParameters);

        // if not sender address, use report
        if (email.SenderAddress.IsNullOrEmpty())
            email = new(BrandingConfiguration.ReportEmail, email.SenderName, email.ReplyToAddress, email.To, email.Subject, email.IsBodyHtml, email.Body, email.Priority, email.Attachments);
        // if reply to address is:
        // - not set
        // - set to report
        // -> overwrite with support email
        if (email.ReplyToAddress.IsNullOrEmpty() || email.SenderAddress == BrandingConfiguration.ReportEmail)
            email = new(email.SenderAddress, email.SenderName, BrandingConfiguration.GetSupportEmail(), email.To, email.Subject, email.IsBodyHtml, email.Body, email.Priority, email.Attachments);

        // The second check reads the sender that the first step may have just set. Example: an
        // email with no sender and reply-to "x" gets the report address as sender, which then
        // forces the reply-to to the support address.
        client.AsService<IEmailPrilanixApi9>().Send(email);
    }

    /// <summary>
    /// Sends an SMS.
    /// </summary>
    /// <param name="sms">The SMS.</param>
    public void SendSms(Sms sms)
    {
        InternalSendSms(sms);
    }

    [ExecutionPoint]
    private void InternalSendSms(Sms sms)
    {
        using var client = PrilanixApi9Client.Create(CoreAccount, CoreAccountServerNodes, PrilanixClientParameters);

        // fill from with brand name
        if (sms.From.IsNullOrEmpty())
        {
            // Example: a 14-character product name fails the 11-character limit, so the brand name
            // is tried. If that is also over 11 characters, it is cut to its first 11.
            var from = BrandingConfiguration.ProductName;
            // SMS from: max 11 characters
            if (from.Length > 11)
                from = BrandingConfiguration.BrandName;
            // SMS from: max 11 characters
            if (from.Length > 11)
                from = from.Substring(0, 11);
            // Only the sender is replaced; recipient and text are carried over as given.
            sms = new (from, sms.To, sms.Text);
        }

        client.AsService<ISmsPrilanixApi9>().Send(sms);
    }

    #region Accounts

    IDictionary<AccountName, AccountState> GetDescendants(AccountName accountName)
    {
        // On a cache miss the factory queries the server for all descendants of the key; on a hit
        // no remote call is made.
        return _accountCache.Get(accountName, InternalGetDescendants);
    }


    AccountState? GetStatus(AccountName accountName)
    {
        // A core-type account looks up descendants of the requested account's root. Any other
        // account type always uses its own name as root, so the cache key depends only on the core
        // account.
        var root = CoreAccount.AccountName.Type == AccountType.Core
            ? accountName.GetRoot()
            : CoreAccount.AccountName;
        var descendants = GetDescendants(root);
        if (descendants == null)
            return null;
        // TryGetValue leaves the state null when the account is not among the descendants, so
        // unknown accounts yield null rather than an error.
        descendants.TryGetValue(accountName, out var accountState);
        return accountState;
    }

    #endregion

    #region Tokens

    public (string Jwt, JwToken JwToken) GenerateToken(AccountName accountName, DateTimeOffset expirationDate, string? name,
        Dictionary<string, ApiRight> rights)
    {
        return InternalGenerateToken(accountName, expirationDate, name, rights);
    }

    [ExecutionPoint]
    private (string Jwt, JwToken JwToken) InternalGenerateToken(AccountName accountName, DateTimeOffset expirationDate, string? name,
        Dictionary<string, ApiRight> rights)
    {
        // The expiration is converted to UTC before the token is built.
        var jwToken = JwToken.Create(accountName, expirationDate.UtcDateTime, name, rights);
        using var keyringFileSystem = OpenReplicatedKeyrings(null);
        // The token is persisted before its JWT is returned, so a caller never holds a JWT whose
        // record was not saved.
        keyringFileSystem.Save(jwToken, _tokenTypeContainer / (jwToken.AuthorizationId + ".json"), _serializer);
        // The JWT string is produced with the signature algorithm of the core account's private
        // key credential, and is returned together with the stored token object.
        return (jwToken.ToJwt(CoreAccount.PrivateKeyCredential.SignatureAlgorithm), jwToken);
    }

    public void RevokeToken(string authorizationId)
    {
        InternalRevokeToken(authorizationId);
    }

    [ExecutionPoint]
    private void InternalRevokeToken(string authorizationId)
    {
        using var keyringFileSystem = OpenReplicatedKeyrings(null);
        // Every token file is loaded in turn until one matches the authorization ID; only the
        // first match is deleted, and nothing happens when none matches.
        var path = keyringFileSystem.GetChildren(_tokenTypeContainer).FirstOrDefault(p => keyringFileSystem.Load<JwToken>(p, _serializer).AuthorizationId == authorizationId);
        if (path != null)
            keyringFileSystem.Delete(path);
    }

    public IReadOnlyList<JwToken> GetTokens()
    {
        return InternalGetTokens();
    }

    [ExecutionPoint]
    private IReadOnlyList<JwToken> InternalGetTokens()
    {
        using var keyringFileSystem = OpenReplicatedKeyrings(null);
        // A missing container means no token was ever saved, so an empty array is returned instead
        // of listing.
        if( !keyringFileSystem.Exists(_tokenTypeContainer))
            return Array.Empty<JwToken>();
        // The list is materialized here, before the keyring file system is disposed by the using
        // declaration; a lazy sequence would read after disposal.
        return keyringFileSystem.GetChildren(_tokenTypeContainer).Select(p => keyringFileSystem.Load<JwToken>(p, _serializer)).List();
    }

    #endregion

    [ExecutionPoint]
    private void InternalUpdatePassword(AccountName accountName, AuthenticationKey oldPassword, AuthenticationKey newPassword)
    {
        using var keyringFileSystem = OpenReplicatedKeyrings(accountName);
        // Replaces the account's authentication key in its replicated keyrings, given the old one.
        KeyringsPair.SetAuthenticationKey(keyringFileSystem, oldPassword, newPassword);
    }

    private IDictionary<AccountName, AccountState> InternalGetDescendants(AccountName start)
    {
        using var client = CreatePrilanixApi9Client();
        // Asks the administration service for the states of all descendants of the start account.
        var status = client.AsService<IAdministrationPrilanixApi9>().GetStatus(RequestedAccountRelation.Descendants, start, false);
        // Keys the result by account name; ToDictionary throws if the server returns the same name
        // twice.
        return status.ToDictionary(a => a.AccountName);
    }

    #region ILocalCoreApi9

    void ILocalCoreApi9.CreateAccount(AccountName accountName, InSecret<string> password, bool lockedMode, ServerNodes? forceServerNodes)
    {
        // Both checks fail with coded messages before any client is created.
        if (accountName == null)
            throw new InvalidOperationException("E1143");
        // Only accounts under the core account, or delegate accounts, may be created here.
        if (!accountName.IsDescendant(CoreAccount.AccountName) && !accountName.IsDelegate)
            throw new InvalidOperationException("E0143");
        using var client = CreatePrilanixApi9Client();
        var administrationPrilanixApi9 = client.AsService<IAdministrationPrilanixApi9>();
        var securityPrilanixApi9 = client.AsService<ISecurityPrilanixApi9>();
        // The password is read out of its secret wrapper using the session certificate and becomes
        // the new account's authentication key.
        var authenticationKey = new AuthenticationKey(password.GetData(SessionCertificate));
        // The keyrings pair is always created writable and in locked mode, while the caller's
        // lockedMode is passed separately to the creation request. Without forced server nodes the
        // default restriction is used.
        var accountCreation =
            new AccountCreation(
                new KeyringsPair(authenticationKey, writable: true, lockedMode: true),
                lockedMode,
                forceServerNodes ?? default,                                              // restrict to chosen server
                default,             // server restriction which is for the server themselves
                default,                                                       // account creation is not validated
                new(authenticationKey, X509CertificateSerializer.FromCert(securityPrilanixApi9.GetCertificate()))); // import authentication key and certificate from server
        // Delegates and descendants are created through different administration calls with the
        // same creation data.
        if(accountName.IsDelegate)
            administrationPrilanixApi9.CreateDelegate3(accountCreation, accountName);
        else
            administrationPrilanixApi9.CreateDescendant3(accountCreation, accountName);
    }

    AccountState? ILocalCoreApi9.GetAccountStatus(AccountName info)
    {
        AccountName? accountName = info;

        // A null name returns null without touching the cache or the server.
        if (accountName == null)
            return null;

        return GetStatus(accountName);
    }

    ImmutableArray<ConfigurationKey> ILocalCoreApi9.GetConfigurationKeys()
    {
        // Returns the configuration keys known to the provider, without any remote call.
        return ConfigurationKeysProvider.GetConfigurationKeys();
    }

    #endregion

}
