using GalrozaOne.Backup.Storage.IO.FS9;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.IO.FS9;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Cache;
using GalrozaOne.IO.FS9.Catalog;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Tar;
using GalrozaOne.IO.FS9.Transaction;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.IO.FS9;
using GalrozaOne.Utility;
using System.Collections.Immutable;
#if NETCOREAPP
using GalrozaOne.IO.FS9.Security;

#endif

namespace GalrozaOne.Server.Client;

public static class PrilanixFileSystem9Factory
{
    /// <remarks>This is the place where disk/gate is chosen</remarks>
    public static IFileSystem9 OpenStorage(this CoreAccount coreAccount, ServerNodes serverNodes,
        StorageDescriptor9 storageDescriptor, PrilanixClientParameters parameters,
        out ImmutableArray<ServerNode> selectedServers, BrandingConfiguration? brandingConfiguration,
        PresentationConfiguration? presentationConfiguration, out EntryPath? rootPath,
        PrilanixFileSystem9FactoryAccess access = PrilanixFileSystem9FactoryAccess.Write,
        FileSystemParameters? fileSystemParameters = null,
        ICredentialsSet? credentialsSet = null, bool ejectDisk = false, bool relockVolume = false,
        OnDirectoryContentCacheNew? onNewCache = null,
        FragmentFileSystemParameters? fragmentFileSystemParameters = null)
    {
        fileSystemParameters ??= FileSystemParameters.Default;
        selectedServers = ImmutableArray<ServerNode>.Empty;
        fragmentFileSystemParameters = fragmentFileSystemParameters is not null
            ? fragmentFileSystemParameters with { EncryptionKey = coreAccount.DataKey }
            : new FragmentFileSystemParameters { EncryptionKey = coreAccount.DataKey };

        rootPath = default;
        IFileSystem9 fileSystem9;
        switch (storageDescriptor.Type)
        {
            // a first backup to disk or a server extraction: fragments in split tar files in a folder
            case StorageType.DiskFirstBackup:
            case StorageType.ServerExtraction:
                if (access.HasAny(PrilanixFileSystem9FactoryAccess.Write))
                    fileSystem9 = OpenPhysicalFragmentStorage(coreAccount, VolumeID.FromFullVolumeID(storageDescriptor.VolumeID),
                        storageDescriptor.PhysicalStoragePath, fragmentFileSystemParameters);
                else
                    fileSystem9 = OpenFileFragmentStorage(coreAccount, storageDescriptor.PhysicalStoragePath,
                        fragmentFileSystemParameters);

                break;
            case StorageType.Online:
                // gate traffic is quite small, we use small fragments (good for update/edit)
                fileSystem9 = OpenRemote(coreAccount, serverNodes, string.Empty, parameters, access, fileSystemParameters,
                    onNewCache, out selectedServers,
                    fragmentFileSystemParameters with { FragmentSize = Prilanix.OnlineFragmentSize });
                break;
            case StorageType.OnBox:
                // default MTU is typically 1464
                // ServerDrive implementations can add ~30 bytes (header, etc.) that will make payload being fragmented into 2x 1500-byte packets
                // 1450 is then set to be safe
                // this can be well optimized to fit ServerDrive, which is the best when internal network runs with jumbo (9000) frames
                // this however requires to be really sure about the transport layer (related to Openness)
                fileSystem9 = OpenRemote(coreAccount,
                    // force servers
                    ServerNodes.FromServers([storageDescriptor.Server!]),
                    storageDescriptor.Server!.Host!,
                    parameters with { Mtu = Prilanix.OnBoxMtu },
                    access, fileSystemParameters, onNewCache,
                    out selectedServers, fragmentFileSystemParameters with { FragmentSize = Prilanix.OnBoxFragmentSize });
                break;
            case StorageType.LocalReplication:
                fileSystem9 = OpenPhysicalFileSystem(coreAccount, storageDescriptor, credentialsSet, ejectDisk, relockVolume,
                    brandingConfiguration,
                    presentationConfiguration, out rootPath).SwitchWithFlush(access);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return fileSystem9;
    }

    /// <summary>
    /// Checks write access (when required) by writing and removing a temporary test file
    /// </summary>
    private static IFileSystem9 SwitchWithFlush(this IFileSystem9 fileSystem, PrilanixFileSystem9FactoryAccess access)
    {
        if (!GalrozaOne.Utility.EnumUtility.HasAny(access, PrilanixFileSystem9FactoryAccess.Write))
            return fileSystem;
        var path = EntryPath.Relative($"Galroza One temporary access test file (safe to remove) {Guid.NewGuid()}");
        try
        {
            fileSystem.Write(path, new byte[1]);
        }
        finally
        {
            fileSystem.TryRemove(path);
        }

        return fileSystem;
    }

    private static IFileSystem9 OpenPhysicalFragmentStorage(CoreAccount coreAccount,
        VolumeID? volumeID,
        EntryPath physicalStoragePath,
        FragmentFileSystemParameters fragmentFileSystemParameters)
    {
        // volume is only mounted here => disk is expected to be plugged
        var fileSystem = UnifiedFileSystem9.CreateLocal();
        if (volumeID is not null)
            physicalStoragePath = fileSystem.AsService<IDriveFileSystem9>()!.MountVolume(volumeID) / physicalStoragePath;
        var fileSystemReplayer = new SplitTarWriterFileSystem9(physicalStoragePath, fileSystem, true, true);
        var fileSystem9 = OpenFragmentFileSystem(coreAccount.AccountName, fileSystemReplayer,
            fragmentFileSystemParameters);
        return fileSystem9;
    }

    private static IFileSystem9 OpenFileFragmentStorage(CoreAccount coreAccount,
        EntryPath path,
        FragmentFileSystemParameters fragmentFileSystemParameters)
    {
        IFileSystem9 sourceFileSystem9 = new SplitTarReaderFileSystem9(path);
        // try to open storage directory
        var storagePath = EntryPath.Relative("storage");
        if (sourceFileSystem9.Exists(storagePath))
            sourceFileSystem9 = sourceFileSystem9.Chroot(storagePath);
        var fileSystem = OpenFragmentFileSystem(coreAccount.AccountName, sourceFileSystem9,
            fragmentFileSystemParameters);
        return fileSystem;
    }

    private static IFileSystem9 OpenPhysicalFileSystem(CoreAccount coreAccount, StorageDescriptor9 storageDescriptor,
        ICredentialsSet? credentialsSet, bool ejectDisk, bool relockVolume, BrandingConfiguration? brandingConfiguration,
        PresentationConfiguration? presentationConfiguration, out EntryPath? rootPath)
    {
        IFileSystem9 fileSystem;
        EntryPath? volumePath;
        if (storageDescriptor.VolumeID is not null)
            (fileSystem, volumePath) = OpenPhysicalDiscStorage(
                VolumeID.FromFullVolumeID(storageDescriptor.VolumeID),
                credentialsSet, ejectDisk, relockVolume);
        else
            (fileSystem, volumePath) = OpenPhysicalFolderFileSystem(storageDescriptor.PhysicalStoragePath);

        fileSystem.AsService<ICredentialFileSystem9>()?.SetCredentials(credentialsSet);

        // vendor
        if (brandingConfiguration is not null)
            volumePath /= EntryPath.GetNice(brandingConfiguration.ProductName);
        // chroot from volume to storage
        fileSystem = fileSystem.Chroot(volumePath, true);

        // if no transaction support, then construct it
        if (fileSystem.AsService<ITransactionFileSystem9>() is null)
            fileSystem = CreateTransactionFileSystem(fileSystem);

        // create account (if either a) account is specified, b) do not want account folder wherever)
        if (coreAccount is not null && presentationConfiguration is not null)
            fileSystem = fileSystem.Chroot(EntryPath.Relative(fileSystem.GetCreatableEntryName(EntryPath.Relative(),
                presentationConfiguration.AccountNameFormatter.ToDisplay(coreAccount.AccountName))));

        rootPath = volumePath;
        return fileSystem;
    }

    public static TransactionFileSystem9 CreateTransactionFileSystem(IFileSystem9 accountsFileSystem9)
    {
        var transactionPath = accountsFileSystem9.GetCreatablePath(
            EntryPath.Relative(EntryPath.GetNice(".Transactions")));
        return new TransactionFileSystem9(accountsFileSystem9, transactionPath);
    }

    /// <summary>
    /// Physical disc protocol.
    /// This is used when we don't use Prilanix.
    /// </summary>
    private static FileSystemRoot OpenPhysicalDiscStorage(VolumeID volumeID, ICredentialsSet? credentialsSet,
        bool eject, bool relock)
    {
        IFileSystem9 fileSystem = UnifiedFileSystem9.CreateLocal();
        fileSystem.AsService<IDriveFileSystem9>()?.PlugVolume(volumeID, eject);
        if (credentialsSet?.GetCredential<PasswordCredential>(EntryPath.Absolute("localhost", "volumes",
                volumeID.FullVolumeID)) is { } passwordCredential)
            fileSystem.AsService<IDriveFileSystem9>()?.UnlockVolume(volumeID, passwordCredential.Password, !eject && relock);
        var volumePath = fileSystem.AsService<IDriveFileSystem9>()?.MountVolume(volumeID);
        return (fileSystem, volumePath);
    }

    private static FileSystemRoot OpenPhysicalFolderFileSystem(EntryPath storagePath)
    {
        IFileSystem9 unifiedFileSystem9 = UnifiedFileSystem9.CreateLocal();
        var path = storagePath ?? throw new FileSystem9VolumeNotFoundException("No storage specify");
        return (unifiedFileSystem9, path);
    }

    private static IFileSystem9 OpenRemote(this CoreAccount coreAccount, ServerNodes serverNodes, string remoteFileSystemID,
        PrilanixClientParameters parameters, PrilanixFileSystem9FactoryAccess access, FileSystemParameters fileSystemParameters,
        OnDirectoryContentCacheNew? onNewCache,
        out ImmutableArray<ServerNode> selectedServers,
        FragmentFileSystemParameters fragmentFileSystemParameters)
    {
        using var prilanixApi9Client = PrilanixApi9Client.Create(coreAccount, serverNodes, parameters);
        var fileSystem = prilanixApi9Client.TryOpenFileSystem<IStoragePrilanixApi9>(out selectedServers, coreAccount.AccountName);
        if (fileSystem is null)
            throw new FileSystem9ConnectionException("Can’t open storage on any server");
        return OpenRemoteStorage(coreAccount.AccountName, fragmentFileSystemParameters, remoteFileSystemID,
            fileSystem, access,
            fileSystemParameters, onNewCache);
    }

    public static IFileSystem9 OpenRemoteStorage(this AccountName accountName,
        FragmentFileSystemParameters? fragmentFileSystemParameters, string? remoteFileSystemID,
        IFileSystem9 remoteFilesystem, PrilanixFileSystem9FactoryAccess access, FileSystemParameters? parameters = null,
        OnDirectoryContentCacheNew? onNewCache = null)
    {
        parameters ??= FileSystemParameters.Default;
        fragmentFileSystemParameters ??= FragmentFileSystemParameters.Default;

        // first is remote file system
        IFileSystem9 fileSystem = remoteFilesystem;
        // add payload fragmentation (if enabled, etc.)
        fileSystem = OpenFragmentFileSystem(accountName, fileSystem, fragmentFileSystemParameters);

        fileSystem = OpenDirectoryContentCacheFileSystem(accountName, fileSystem, access, parameters, onNewCache,
            remoteFileSystemID,
            remoteFilesystem);
        // also create unified file system (this one is useful for prilanix -> remote)
        fileSystem = UnifiedFileSystem9.Create().RegisterDefault(fileSystem)
            .Register(new DiscUtilsFileSystem.NestedDiscUtilsFileSystem());
        return fileSystem;
    }

    private static IFileSystem9 OpenDirectoryContentCacheFileSystem(AccountName accountName, IFileSystem9 fileSystem, PrilanixFileSystem9FactoryAccess access, FileSystemParameters parameters, OnDirectoryContentCacheNew? onNewCache,
        string? primaryFileSystemID, IFileSystem9 remoteFilesystem)
    {
        if (parameters.Cache == FileSystemParametersCache.Persistent && primaryFileSystemID is null)
            throw new ArgumentException("A valid target ID must be specified");

        var catalogID = $"{accountName}.8";
        DirectoryContentCacheFileSystemParameters? parameters1 = parameters.Cache switch
        {
            FileSystemParametersCache.Persistent => new DirectoryContentCacheFileSystemParameters
            {
                InnerFileSystem = fileSystem,
                CatalogID = catalogID,
                TargetID = primaryFileSystemID!,
                OnNewCache = onNewCache,
                RemoteIDFileSystem = remoteFilesystem,
                PreloadDepth = parameters.CachePreloadDepth,
            },
            FileSystemParametersCache.Volatile => new DirectoryContentCacheFileSystemParameters
            {
                InnerFileSystem = fileSystem,
                EntryCatalog = new MemoryEntryCatalog<DirectoryContentCacheFileSystem9CatalogEntry>(),
                OnNewCache = onNewCache,
                PreloadDepth = parameters.CachePreloadDepth,
            },
            _ => null,
        };
        if (parameters1 is not null)
            // cache file (typically for remote)
            fileSystem = OpenCachedFileSystem(new DirectoryContentCacheFileSystem9(parameters1));
        if (parameters.Cache != FileSystemParametersCache.Persistent
            && access.HasAny(PrilanixFileSystem9FactoryAccess.Write))
        {
            Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Warning, $"Cache was not persistent {parameters.Cache}, clearing it");
            DirectoryContentCacheFileSystem9.Clear(catalogID, primaryFileSystemID!);
        }

        return fileSystem;
    }

    private static DirectoryContentCacheFileSystem9 OpenCachedFileSystem(DirectoryContentCacheFileSystem9 cacheFileSystem)
    {
        var startPath = EntryPath.Relative();
        cacheFileSystem.CheckCache(startPath);
        return cacheFileSystem;
    }

    private static IFileSystem9 OpenFragmentFileSystem(AccountName accountName, IFileSystem9 fileSystem,
        FragmentFileSystemParameters fragmentFileSystemParameters)
    {
        fileSystem = StorageFileSystem9Factory.CreateRawFragment(accountName, fileSystem, fragmentFileSystemParameters);
        return fileSystem;
    }

    public static IFileSystem9 OpenReplicatedKeyrings(this CoreAccount coreAccount,
        IEnumerable<ServerNode> serverNodes, PrilanixClientParameters parameters, AccountName? accountNameOverride = null, bool assumeMirrorsAreSynchronized = false)
    {
        var replicatedKeyValues =
            serverNodes.Select(s =>
            {
                var prilanixFileSystem9 = new PrilanixFileSystem9(parameters.AllowInvalidCertificate);
                prilanixFileSystem9.SetCredentials(coreAccount);
                prilanixFileSystem9.SetProxy(parameters.ProxyConfiguration);
                prilanixFileSystem9.SetTimeout(parameters.RetryTimeout, parameters.ConnectTimeout,
                    parameters.ReceiveTimeout, parameters.SendTimeout);
                var keyringRoot = EntryPath.Absolute(s.HostName, PrilanixFileSystem9.Scheme, ServerDefinitions.VersionS9,
                    (accountNameOverride ?? coreAccount.AccountName).FullName, Namespaces.Keyrings);
                return new KeyValuePair<ServerNode, IFileSystem9>(s, prilanixFileSystem9.Chroot(keyringRoot));
            });
        return new ReplicatedAccountFileSystem9(null, replicatedKeyValues, assumeMirrorsAreSynchronized);
    }
}
