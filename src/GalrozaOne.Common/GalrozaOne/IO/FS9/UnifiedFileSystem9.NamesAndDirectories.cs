using System.Collections.Immutable;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.Log;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// A file system, which includes any specialized implementation
/// </summary>
/// <remarks>
/// This implementation is based on "filtering" - IFileSystem runtime components are filtered depending on the use case.
/// See documentation for more, including implementation details.
/// </remarks>
public partial class UnifiedFileSystem9 : IAutoDisposable, IDisposable, IFileSystem9, IComponentSystem9, IServiceProvider, ICredentialFileSystem9, INetworkingFileSystem9, IProxyFileSystem9, ISpecialDirectoriesFileSystem9, ITransactionFileSystem9, IDriveFileSystem9, IDisplayInformationFileSystem9, IHostDiscoveryFileSystem9, IPurgeFileSystem9, IAuditFileSystem9, INotifyFileSystem9, IAttributesFileSystem9, IVersionFileSystem9, ICacheFileSystem9, ICopyFileSystem9, IOwnerFileSystem9, IBatchFileSystem9, INameFileSystem9, IFileComponentSystem9, ISnapshotComponentSystem9, IApiKeysFileSystem, IChangeBlockFileSystem9, IFragmentFileSystem9, IResilientChangeTrackingFileSystem, IChildrenComponentSystem, IAtomicFileSystem
{
    /// <summary>
    /// Attempts to copy a file or a directory to the target.
    /// </summary>
    /// <param name="sourcePath">Source path.</param>
    /// <param name="sourceVersions">Source version(s), if applicable.</param>
    /// <param name="targetFileSystem"></param>
    /// <param name="targetPath">Target path.</param>
    /// <param name="options">Behavior options.</param>
    /// <param name="callback">Invoked while processing entries to be copied.</param>
    /// <param name="transactionSource">The transaction source. This could be: a local path; then any existing transaction is ignored; a remote path with a transaction ID; then this transaction is used; null; then a new transaction is started, if needed.</param>
    /// <param name="identitySource">Identity source, a local or remote (<see cref="Path"/>) name of the user at the origin of the transfer.</param>
    /// <returns><c>true</c> if the copy could be attempted with success, <c>false</c> if not supported.</returns>
    public bool TryCopyTo(AnyPath sourcePath, DateTime?[] sourceVersions, IComponentSystem9 targetFileSystem, AnyPath targetPath, EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback callback = null, Transactions.TransactionSource transactionSource = null, Security.IdentitySource identitySource = null)
    {
        // we need to resolve source file system (all at once: we can't cut a file system in 2 parts)
        var (sourceRootFileSystem, sourceEntryPath) = ResolveComponentAndPath(sourcePath, null, LookupMode.Full);

        // Returns false, not throwing, when the resolved component has no copy service. The
        // component gets the path relative to itself, not the original path.
        return sourceRootFileSystem.AsService<ICopyFileSystem9>()?.TryCopyTo(sourceEntryPath, sourceVersions,
            targetFileSystem, targetPath, options, callback, transactionSource, identitySource)
            ?? false;
    }

    /// <summary>
    /// Attempts to copy a file or a directory from the source.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">Source path.</param>
    /// <param name="sourceVersions">Source version(s), if applicable.</param>
    /// <param name="targetPath">Target path.</param>
    /// <param name="options">Behavior options.</param>
    /// <param name="callback">Invoked while processing entries to be copied.</param>
    /// <param name="transactionSource">The transaction source. This could be: a local path; then any existing transaction is ignored; a remote path with a transaction ID; then this transaction is used; null; then a new transaction is started, if needed.</param>
    /// <param name="identitySource">Identity source, a local or remote (<see cref="Path"/>) name of the user at the origin of the transfer.</param>
    /// <returns><c>true</c> if the copy could be attempted with success, <c>false</c> if not supported.</returns>
    public bool TryCopyFrom(IComponentSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback callback = null, Transactions.TransactionSource transactionSource = null, Security.IdentitySource identitySource = null)
    {
        // we need to resolve target file system (all at once: we can't cut a file system in 2 parts)
        var (targetRootFileSystem, targetEntryPath) = ResolveComponentAndPath(targetPath, null, LookupMode.Full);

        // Only the target is resolved here; the source system and its path are passed on
        // unchanged.
        return targetRootFileSystem?.AsService<ICopyFileSystem9>()?.TryCopyFrom(sourceFileSystem, sourcePath, sourceVersions,
            targetEntryPath, options, callback, transactionSource, identitySource)
            ?? false;
    }

    /// <summary>
    /// Deletes the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">Entry access</param>
    /// <param name="recurse">Recurse into directories</param>
    /// <param name="transactionSource">The transaction source. This could be: a local path; then any existing transaction is ignored; a remote path with a transaction ID; then this transaction is used; null; then a new transaction is started, if needed.</param>
    /// <param name="identitySource">Identity source, a local or remote (<see cref="Path"/>) name of the user at the origin of the transfer.</param>
    public void Delete(AnyPath path, DateTime? version = default, EntryAccess access = EntryAccess.Write, bool recurse = false, Transactions.TransactionSource transactionSource = null, Security.IdentitySource identitySource = null)
    {
        var (rootFileSystem, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Full);

        // When the resolved component offers no IFileSystem9 service, nothing is deleted and no
        // error is raised.
        rootFileSystem.AsService<IFileSystem9>()?.Delete(entryPath, version, access, recurse, transactionSource, identitySource);
    }

    /// <summary>
    /// Shortcut redirector
    /// </summary>
    public string GetCreatableEntryName(AnyPath parentFolderPath, string rawEntryName)
    {
        var (rootFileSystem, entryPath) = ResolveComponentAndPath(parentFolderPath, null, LookupMode.NameOnly);
        // The raw name comes back unchanged when no name service is found.
        return rootFileSystem?.AsService<INameFileSystem9>()?.GetCreatableEntryName(entryPath, rawEntryName) ?? rawEntryName;
    }

    /// <summary>
    /// Shortcut redirector
    /// </summary>
    public EntryPath GetCreatablePath(EntryPath path)
    {
        // Absolute paths of at most two parts are returned as they are, without resolving a
        // component. Only deeper paths reach a name service.
        if (path is not null && path.IsAbsolute && path.Length <= 2)
            return path;

        var fileSystem = GetComponentSystem(path, null, null, LookupMode.NameOnly);

        return fileSystem?.AsService<INameFileSystem9>()?.GetCreatablePath(path) ?? path;
    }

    /// <summary>
    /// Shortcut redirector
    /// </summary>
    public EntryPath GetCorrectPathCase(EntryPath path)
    {
        // Absolute paths of at most two parts keep their case as given, with no lookup; deeper
        // paths are corrected by the component's name service.
        if (path is not null && path.IsAbsolute && path.Length <= 2)
            return path;

        var fileSystem = GetComponentSystem(path, null, null, LookupMode.NameOnly);

        return fileSystem?.AsService<INameFileSystem9>()?.GetCorrectPathCase(path)
            ?? path;
    }

    /// <summary>
    /// Shortcut redirector
    /// </summary>
    public int GetMaximumPathLength(AnyPath path)
    {
        var (rootFileSystem, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Full);

        // int.MaxValue stands for "no known limit" when no name service answers.
        return rootFileSystem?.AsService<INameFileSystem9>()?.GetMaximumPathLength(entryPath) ?? int.MaxValue;
    }

    public int CompareNames(AnyPath parent, string aName, string bName)
    {
        var (rootFileSystem, entryPath) = ResolveComponentAndPath(parent, null, LookupMode.NameOnly);
        // A parent with no parts lists hosts, so the names are host names. A parent with one part
        // always uses case-insensitive ordinal comparison and is never delegated to a component.
        if (entryPath.Length == 0)
            return CompareHostNames(aName, bName);
        if (entryPath.Length == 1)
            return StringComparer.OrdinalIgnoreCase.Compare(aName, bName);
        return CompareNamesInParent(rootFileSystem?.AsService<INameFileSystem9>(), entryPath, aName, bName);
    }

    private static int CompareNamesInParent(INameFileSystem9 nameFileSystem, EntryPath parent, string aName, string bName)
    {
        // This fallback uses the same case-insensitive ordinal rule as the hash fallback in
        // GetNameHashCodeInParent, so equality and hashing agree.
        if (nameFileSystem is null)
            return string.Compare(aName, bName, StringComparison.OrdinalIgnoreCase);
        return nameFileSystem.CompareNames(parent, aName, bName);
    }

    private static int CompareHostNames(string aName, string bName)
    {
        // Every local-host alias becomes the empty string, so two different aliases for the local
        // machine compare as 0. It also makes a local host sort before any named host.
        if (DnsEx.IsLocalHost(aName))
            aName = "";
        if (DnsEx.IsLocalHost(bName))
            bName = "";
        return string.Compare(aName, bName, StringComparison.OrdinalIgnoreCase);
    }

    public int GetNameHashCode(AnyPath parent, string name)
    {
        var (rootFileSystem, entryPath) = ResolveComponentAndPath(parent, null, LookupMode.NameOnly);
        // This must follow the same branches as CompareNames, so that names comparing equal also
        // hash equally; keep the two methods in step.
        if (entryPath.Length == 0)
            return GetHostNameHashCode(name);
        if (entryPath.Length == 1)
            return StringComparer.OrdinalIgnoreCase.GetHashCode(name);
        return GetNameHashCodeInParent(rootFileSystem?.AsService<INameFileSystem9>(), entryPath, name);
    }

    private static int GetNameHashCodeInParent(INameFileSystem9 nameFileSystem, EntryPath parent, string name)
    {
        if (nameFileSystem is null)
            return name.GetHashCode(StringComparison.OrdinalIgnoreCase);
        return nameFileSystem.GetNameHashCode(parent, name);
    }

    private static int GetHostNameHashCode(string name)
    {
        // Every local-host name hashes to the same constant so that names CompareHostNames treats
        // as equal also share a hash code. Other names may still produce 127 as well; that is only
        // a collision, not a wrong match.
        if (DnsEx.IsLocalHost(name))
            return 127;
        return name.GetHashCode(StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Shortcut redirector
    /// </summary>
    public bool DependsOnCredential(AnyPath path)
    {
        var (rootFileSystem, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Full);
        return rootFileSystem?.AsService<ICredentialFileSystem9>()?.DependsOnCredential(entryPath) ?? false;
    }

    /// <inheritdoc />
    /// <remarks>We want to retain the credentials, because we also have to pass the credentials set to filtered rootFileSystem</remarks>
    public void SetCredentials(ICredentialsSet credentials)
    {
        // The set is stored before it is forwarded, because the remarks say it must be retained
        // for the filtered components.
        credentialsSet = credentials;
        foreach (var credentialFileSystem in componentSystems.OfService<ICredentialFileSystem9>())
            credentialFileSystem.SetCredentials(credentialsSet);
    }

    public ICredential GetNewCredential(AnyPath path)
    {
        var (rootFileSystem, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Full);
        return rootFileSystem?.AsService<ICredentialFileSystem9>()?.GetNewCredential(entryPath);
    }

    /// <inheritdoc />
    public long? BytesPerSecond
    {
        get
        {
            // Max over nullable longs skips nulls. It returns null when there are no networking
            // components or none has a limit, and otherwise the highest limit among them.
            return fileSystems.OfType<INetworkingFileSystem9>().Max(n => n.BytesPerSecond);
        }
        set
        {
            // The same value, including null, is pushed to every networking component, so they end
            // up sharing one limit.
            fileSystems.OfType<INetworkingFileSystem9>().ForEach(n => n.BytesPerSecond = value);
        }
    }

    /// <inheritdoc />
    public ConnectionAudit ConnectionAudit
        => fileSystems.OfService<INetworkingFileSystem9>()
            .Aggregate(ConnectionAudit.Zero, (ca, a) => ca.Add(a.ConnectionAudit));

    /// <inheritdoc />
    public void SetProxy(ProxyConfiguration proxyConfiguration)
    {
        // The configuration is stored before it is forwarded to every component that takes a
        // proxy.
        this.proxyConfiguration = proxyConfiguration;
        foreach (var proxyFileSystem in componentSystems.OfService<IProxyFileSystem9>())
            proxyFileSystem.SetProxy(proxyConfiguration);
    }

    public void SetTimeout(TimeSpan? retryTimeout = default, TimeSpan? connectTimeout = default, TimeSpan? readTimeout = default, TimeSpan? writeTimeout = default)
    {
        // Null timeouts are forwarded as they are; each component decides what a missing value
        // means.
        foreach (var networkingFileSystem in fileSystems.OfService<INetworkingFileSystem9>())
            networkingFileSystem.SetTimeout(retryTimeout, connectTimeout, readTimeout, writeTimeout);
    }

    public void SetMtu(int mtu)
    {
        foreach (var networkingFileSystem in fileSystems.OfService<INetworkingFileSystem9>())
            networkingFileSystem.SetMtu(mtu);
    }

    /// <summary>
    /// Constants is an optional feature: if it is not supported, we might not be able to determine what product we are using.
    /// </summary>
    /// <value>The constants file system.</value>
    public ISpecialDirectoriesFileSystem9 SpecialDirectories
    {
        // The result is cached only once it is non-null, so the component search repeats on every
        // access until a provider is found. The setter replaces whatever was found or cached.
        get => specialDirectories ??= FindSingleSpecialDirectories();
        set => specialDirectories = value;
    }

    private ISpecialDirectoriesFileSystem9 FindSingleSpecialDirectories()
    {
        var specialDirectoriesFileSystems = fileSystems.OfService<ISpecialDirectoriesFileSystem9>().ToImmutableArray();
        foreach (var specialDirectoriesFileSystem in specialDirectoriesFileSystems)
            Log9.WriteDebug($"{specialDirectoriesFileSystem.GetType()} is ISpecialDirectoriesFileSystem9");
        // SingleOrDefault returns null when no component offers the service and throws when more
        // than one does. The debug lines above are written first, so the competing types are
        // already logged when it throws.
        return specialDirectoriesFileSystems.SingleOrDefault();
    }

    /// <summary>
    /// This and the directory lookups below all return null when no single special-directories
    /// component exists.
    /// </summary>
    public EntryPath EditorRelativePath
        => SpecialDirectories?.EditorRelativePath;

    public EntryPath ProductRelativePath
        => SpecialDirectories?.ProductRelativePath;

    public EntryPath ToolRelativePath
        => SpecialDirectories?.ToolRelativePath;

    public EntryPath GetLogDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetLogDirectory(toolRelativePath);

    public EntryPath GetTempDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetTempDirectory(toolRelativePath);

    public EntryPath GetFastTempDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetFastTempDirectory(toolRelativePath);

    public EntryPath GetSpoolDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetSpoolDirectory(toolRelativePath);

    public EntryPath GetCacheDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetCacheDirectory(toolRelativePath);

    public EntryPath GetLockDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetLockDirectory(toolRelativePath);

    public EntryPath GetRunDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetRunDirectory(toolRelativePath);

    public EntryPath GetConfigurationDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetConfigurationDirectory(toolRelativePath);

    public EntryPath GetLocalStorageDirectory(EntryPath toolRelativePath = null)
        => SpecialDirectories?.GetLocalStorageDirectory(toolRelativePath);

    public EntryPath GetLegacyCommonApplicationDirectory(string productName = "GalrozaOne")
        => SpecialDirectories?.GetLegacyCommonApplicationDirectory(productName);
}
