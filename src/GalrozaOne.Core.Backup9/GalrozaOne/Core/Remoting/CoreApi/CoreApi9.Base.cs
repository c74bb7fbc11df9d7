using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Strategy;
using GalrozaOne.Core.Utility;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using File = GalrozaOne.Backup.Api.Data.File;

namespace GalrozaOne.Core.Remoting.CoreApi;

/// <summary>
/// The base of the core API: the configurations it is built with, the clients of the backup server, the remote file
/// systems, and the members of <see cref="ICoreApi9" /> that the other parts of the class don't hold.
/// </summary>
public abstract partial class CoreApi9
{
    /// <summary>
    /// Account data entries are stored in the account's keyrings under this prefix.
    /// </summary>
    private const string AccountDataFileNamePrefix = "account-data.";

    /// <summary>
    /// Configuration key of the accounts that the authentication key is shared with.
    /// </summary>
    private const string AuthKeySharesKey = "Account.AuthKeyShares";

    private readonly object _remoteFileSystemsLock = new();
    private readonly Dictionary<EntryPath, (IFileSystem9 FileSystem, DateTime Expiry)> _remoteFileSystems = new();
    private X509Certificate2? _sessionCertificate;
    private StorageUnitProvider? _storageUnitProvider;

    protected CoreApi9(INetworkConfiguration networkConfiguration, ICoreAccountConfiguration coreAccountConfiguration,
        IStrategiesConfigurationSources strategiesConfigurationSources, BrandingConfiguration brandingConfiguration,
        PresentationConfiguration presentationConfiguration, AccessControlConfiguration accessControlConfiguration,
        AccountConfiguration accountConfiguration, TransferSessionsProvider transferSessionsProvider,
        ConfigurationStack configurationStack, IOneFactory oneFactory)
    {
        NetworkConfiguration = networkConfiguration;
        CoreAccountConfiguration = coreAccountConfiguration;
        StrategiesConfigurationSources = strategiesConfigurationSources;
        BrandingConfiguration = brandingConfiguration;
        PresentationConfiguration = presentationConfiguration;
        AccessControlConfiguration = accessControlConfiguration;
        AccountConfiguration = accountConfiguration;
        TransferSessionsProvider = transferSessionsProvider;
        ConfigurationStack = configurationStack;
        OneFactory = oneFactory;
    }

    protected INetworkConfiguration NetworkConfiguration { get; }
    protected ICoreAccountConfiguration CoreAccountConfiguration { get; }
    protected IStrategiesConfigurationSources StrategiesConfigurationSources { get; }
    protected BrandingConfiguration BrandingConfiguration { get; }
    protected PresentationConfiguration PresentationConfiguration { get; }
    protected AccessControlConfiguration AccessControlConfiguration { get; }
    protected AccountConfiguration AccountConfiguration { get; }
    protected TransferSessionsProvider TransferSessionsProvider { get; }
    protected ConfigurationStack ConfigurationStack { get; }
    protected IOneFactory OneFactory { get; }

    /// <summary>
    /// Gets the account this core acts as.
    /// </summary>
    protected CoreAccount CoreAccount => CoreAccountConfiguration.CoreAccount;

    /// <summary>
    /// Gets the server nodes of the core account.
    /// </summary>
    protected ServerNodes CoreAccountServerNodes => CoreAccountConfiguration.CoreAccountServerNodes;

    /// <summary>
    /// Gets the certificate that callers encrypt their secrets with (passwords, keys); made once per instance.
    /// </summary>
    protected X509Certificate2 SessionCertificate
        => _sessionCertificate ??= X509CertificateUtility.CreateCertificate("CN=" + GetType().Name + " session", CertificatePurpose.Authentication,
            CertificateUsage.None, null, RSA.Create(2048));

    /// <summary>
    /// Gets the parameters of the backup server clients.
    /// </summary>
    protected abstract PrilanixClientParameters PrilanixClientParameters { get; }

    /// <summary>
    /// Gets how long an opened remote file system is kept.
    /// </summary>
    protected abstract TimeSpan FileSystemsCacheLifeTime { get; }

    /// <summary>
    /// Gets how long server nodes are kept.
    /// </summary>
    protected abstract TimeSpan ServerNodesCacheFileTime { get; }

    /// <summary>
    /// Gets the file system holding every local and configured source.
    /// </summary>
    protected abstract IFileSystem9 GetUnifiedFileSystem();

    /// <summary>
    /// Opens the file system of a backup storage.
    /// </summary>
    protected abstract IFileSystem9 LoadRemoteFileSystem((CoreAccount CoreAccount, ServerNodes Servers, EntryPath? StoragePath) remoteLocation);

    /// <summary>
    /// Starts a restore of a selection.
    /// </summary>
    protected abstract string StartRestore(IEntryConfiguration restoreRootEntryConfiguration, DateTime? timeBefore,
        EntryPath restoreDestination, EntryPath backupStorageDescriptor = null, DateTime? earliestVersionDate = null,
        bool decompress = false);

    /// <summary>
    /// Gets the storage units provider (online storage and physical sources).
    /// </summary>
    protected StorageUnitProvider StorageUnitProvider => _storageUnitProvider ??= CreateStorageUnitProvider();

    /// <summary>
    /// Creates a client of the backup server, as the core account.
    /// </summary>
    protected PrilanixApi9Client CreatePrilanixApi9Client()
        => PrilanixApi9Client.Create(CoreAccount, CoreAccountServerNodes, PrilanixClientParameters);

    /// <summary>
    /// Creates a client of the backup server on the nodes of an account (the core account's when none is given).
    /// </summary>
    protected PrilanixApi9Client CreateAccountPrilanixApi9Client(AccountName? accountName)
        => accountName == null || accountName == CoreAccount.AccountName
            ? CreatePrilanixApi9Client()
            : PrilanixApi9Client.Create(CoreAccount, GetAccountServerNodes(accountName), PrilanixClientParameters);

    /// <summary>
    /// Opens the keyrings of an account (the core account's when none is given).
    /// </summary>
    protected IFileSystem9 OpenReplicatedKeyrings(AccountName? accountName)
        => CreatePrilanixApi9Client().TryOpenFileSystem<IKeyringsPrilanixApi9>(accountName)
           ?? throw new FileSystem9EntryNotFoundException($"No keyrings for {accountName ?? CoreAccount.AccountName}");

    /// <summary>
    /// Gets the configuration of an account: its strategy on top of the main configuration.
    /// </summary>
    protected ConfigurationStack GetConfigurationStorage(AccountName accountName, AccountState? accountState)
        => ConfigurationStack.WithPrependWriter(StrategiesConfigurationSources.GetSource(accountName, accountState));

    /// <summary>
    /// Gets the configuration that transfers of an account read.
    /// </summary>
    protected ConfigurationStack CreateTransferConfigurationProvider(AccountName accountName)
        => GetConfigurationStorage(accountName, null);

    /// <summary>
    /// Gets the file system of a backup storage (the core account's default storage when no path is given), kept for
    /// <see cref="FileSystemsCacheLifeTime" />.
    /// </summary>
    protected IFileSystem9? GetRemoteFileSystem(EntryPath? storagePath)
    {
        var key = storagePath ?? EntryPath.Absolute();
        lock (_remoteFileSystemsLock)
        {
            var now = DateTime.UtcNow;
            if (_remoteFileSystems.TryGetValue(key, out var cached) && cached.Expiry > now)
                return cached.FileSystem;
            var fileSystem = LoadRemoteFileSystem((CoreAccount, CoreAccountServerNodes, storagePath));
            _remoteFileSystems[key] = (fileSystem, now + FileSystemsCacheLifeTime);
            return fileSystem;
        }
    }

    /// <summary>
    /// Gets the entries shown below a storage path that the storage itself doesn't hold; none here.
    /// </summary>
    protected virtual IEnumerable<File> GetVirtualFiles(EntryPath path) => [];

    /// <summary>
    /// Gets the cultures of an Accept-Language header, preferred first.
    /// </summary>
    protected IEnumerable<CultureInfo> GetAcceptedCultures(string? acceptedCultures)
        => new PreferredCultureEnumerator(-2) { HeaderText = acceptedCultures ?? "" };

    /// <summary>
    /// Describes an entry of a file system as a file of the API.
    /// </summary>
    private static File GetFile(EntryPath path, GetFileFlags flags, IFileSystem9 fileSystem)
    {
        var versions = fileSystem.GetVersions(path);
        var latest = versions?.OrderByDescending(v => v.Version).FirstOrDefault();
        return new File
        {
            Path = path,
            EntryName = path.Name,
            Type = path.Length == 0 ? FileType.Unknown : latest == null || latest.IsDirectory ? FileType.Folder : FileType.File,
            Versions = flags.HasFlag(GetFileFlags.Versions) && versions != null
                ? Enumerable.Select(versions.Value, v => new FileVersion { Version = v.Version }).ToArray()
                : null,
        };
    }

    /// <summary>
    /// Gets the online storage units.
    /// </summary>
    private IEnumerable<StorageUnit> GetOnlineDevices() => StorageUnitProvider.GetOnlineDevices();

    /// <summary>
    /// Gets the physical storage units holding backups that can be restored.
    /// </summary>
    private IEnumerable<StorageUnit> GetRestorePhysicalSources() => StorageUnitProvider.GetRestorePhysicalSources();

    #region Account data

    /// <summary>
    /// Gets the name of an account data entry.
    /// </summary>
    private static string GetDataName(string name) => AccountDataFileNamePrefix + name;

    /// <summary>
    /// Gets the entry name of the core account's data that a key URI names.
    /// </summary>
    private static string GetCoreAccountKeyHash(string keyUri) => GetDataName(keyUri);

    /// <summary>
    /// Reads an account data entry; null when it doesn't exist.
    /// </summary>
    private byte[]? GetSignaturePublicKey(CoreAccount account, ServerNodes serverNodes, string dataName)
    {
        using var client = PrilanixApi9Client.Create(account, serverNodes, PrilanixClientParameters);
        using var fileSystem = client.TryOpenFileSystem<IKeyringsPrilanixApi9>(account.AccountName);
        var path = EntryPath.Relative(dataName);
        if (fileSystem == null || !fileSystem.Exists(path))
            return null;
        return fileSystem.Read(path);
    }

    /// <summary>
    /// Writes an account data entry (null data deletes it). When <paramref name="throwOnError" /> is false, a storage
    /// error is logged instead of thrown.
    /// </summary>
    private void WriteAccountData(CoreAccount account, ServerNodes serverNodes, string dataName, byte[]? data, bool throwOnError)
    {
        try
        {
            using var client = PrilanixApi9Client.Create(account, serverNodes, PrilanixClientParameters);
            using var fileSystem = client.TryOpenFileSystem<IKeyringsPrilanixApi9>(account.AccountName)
                                   ?? throw new FileSystem9EntryNotFoundException($"No keyrings for {account.AccountName}");
            var path = EntryPath.Relative(dataName);
            if (data == null)
                fileSystem.TryDelete(path);
            else
                fileSystem.Write(path, data, EntryAccess.ReadWrite);
        }
        catch (FileSystem9Exception exception) when (!throwOnError)
        {
            Log9.WriteError($"Could not write account data {dataName}: {exception}");
        }
    }

    #endregion

    /// <summary>
    /// Gets the allowed space of accounts, with where each value comes from.
    /// </summary>
    public AllowedSpace[] GetAllowedSpace(RequestedAccountRelation relation = RequestedAccountRelation.Self, AccountName account = null)
    {
        using var client = CreatePrilanixApi9Client();
        return client.AsService<IAdministrationPrilanixApi9>().GetSpaces(relation, account ?? CoreAccount.AccountName)
            .Select(space => new AllowedSpace
            {
                AccountName = space.Account,
                FromStrategy = space.AllowedOrigin == GalrozaOne.Server.Objects.AllowedSpaceOrigin.Strategy ? space.Allowed?.Value : null,
                FromParameter = space.AllowedOrigin == GalrozaOne.Server.Objects.AllowedSpaceOrigin.Parameter ? space.Allowed?.Value : null,
                FromAncestors = space.AllowedOrigin == GalrozaOne.Server.Objects.AllowedSpaceOrigin.InheritedStrategy ? space.Allowed?.Value : null,
            })
            .ToArray();
    }

    /// <summary>
    /// Gets the branding of an account (or the given branding configuration).
    /// </summary>
    public BrandingPreferences GetBrandingPreferences(AccountName? account = null, BrandingConfiguration? brandingConfiguration = null)
    {
        brandingConfiguration ??= account == null ? BrandingConfiguration : new BrandingConfiguration(CreateTransferConfigurationProvider(account));
        var preferences = new BrandingPreferences();
        preferences.CopyFrom(brandingConfiguration);
        return preferences;
    }

    /// <summary>
    /// Gets the accounts that the authentication key is shared with.
    /// </summary>
    public IReadOnlyList<AccountName> GetAuthKeyShares()
        => ConfigurationStack.Get(AuthKeySharesKey, Array.Empty<AccountName>()).Value ?? [];

    /// <summary>
    /// Shares the authentication key with the given accounts.
    /// </summary>
    public void SetAuthKeyShares(IReadOnlyList<AccountName> targets)
        => ConfigurationStack.Set(AuthKeySharesKey, (targets ?? []).ToArray());

    private sealed partial class PreferredCultureEnumerator
    {
        void IDisposable.Dispose()
        {
            if (state == -3 || state == 1)
                DisposeEnumerator();
        }
    }

    private sealed partial class AccountSetFilter
    {
        public ISet<AccountName> IncludedAccounts = new HashSet<AccountName>();
        public ISet<AccountName> ExcludedAccounts = new HashSet<AccountName>();
    }
}
