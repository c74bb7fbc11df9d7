/*
 * Maps the file-system interface members and protected hooks listed here onto matching
 * InnerSystem… methods, passing each argument along unchanged and returning their results. The
 * constructor stores the wrapped file system in a field, and the InnerSystem… methods in the rest
 * of the partial class work from it. Public members and most protected hooks are virtual, so a
 * derived wrapper can intercept one operation and call base to keep the default forwarding for it.
 * None of the bodies here add checks, caching or locking of their own, so any behaviour beyond
 * forwarding comes from the InnerSystem… side or from an override.
 */
using System.Collections.Immutable;
using System.Globalization;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Wrapper;

/// <summary>
/// The members of <see cref="WrapperFileSystem9{TWrapperEntry}"/> that its callers and derived systems use:
/// each interface member forwards to its "InnerSystem…" implementation, which works on the inner file system.
/// </summary>
public abstract partial class WrapperFileSystem9<TWrapperEntry> : IAutoDisposable, IServiceProvider
{
    /// <summary>
    /// The wrapped file system is stored as given, with no null check here, so a null argument only
    /// surfaces later when an InnerSystem… method uses the field.
    /// </summary>
    protected WrapperFileSystem9(IFileSystem9 innerFileSystem)
    {
        this.innerFileSystem = innerFileSystem;
    }

    #region Wrapper infrastructure

    /// <summary>The wrapped file system</summary>
    public IFileSystem9 InnerFileSystem => InnerSystemInnerFileSystem();

    /// <summary>The comparer of entry paths of the inner file system</summary>
    protected EntryPathComparer EntryPathComparer => InnerSystemEntryPathComparer();

    /// <summary>The services this wrapper implements by itself, even when the inner system lacks them</summary>
    protected virtual ImmutableArray<Type> ImplementedServices => InnerSystemImplementedServices();

    /// <summary>
    /// Virtual hook that judges one wrapper entry; an override replaces the InnerSystemIsAllowed
    /// decision for that entry and must call base if it wants to keep it.
    /// </summary>
    protected virtual bool IsAllowed(TWrapperEntry wrapperEntry) => InnerSystemIsAllowed(wrapperEntry);

    /// <summary>
    /// Receives the inner version information together with its wrapper entry and returns the
    /// version to report; by default InnerSystemTryCreateVersion builds it.
    /// </summary>
    protected virtual EntryVersionInformation TryCreateVersion(EntryVersionInformation entryVersionInformation, TWrapperEntry wrapperEntry)
        => InnerSystemTryCreateVersion(entryVersionInformation, wrapperEntry);

    /// <summary>
    /// Non-virtual, so derived systems can't change how an entry path becomes a wrapper entry;
    /// InnerSystemToWrapperEntry alone decides it.
    /// </summary>
    protected TWrapperEntry ToWrapperEntry(EntryPath entryPath) => InnerSystemToWrapperEntry(entryPath);

    /// <summary>
    /// Shares its name with the path overload but takes and returns an AnyVersion, so the
    /// argument's static type alone selects which InnerSystemToWrapperEntry runs.
    /// </summary>
    protected AnyVersion ToWrapperEntry(AnyVersion version) => InnerSystemToWrapperEntry(version);

    /// <summary>
    /// This overload has no mustExist flag and leaves that choice to InnerSystemGetWrapperEntry;
    /// the overload below passes it explicitly.
    /// </summary>
    protected Wrappers GetWrapperEntry(AnyPath anyPath, TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemGetWrapperEntry(anyPath, transactionSource, identitySource);

    /// <summary>
    /// Returns a non-nullable Wrappers, unlike the TryGetWrapperEntry overloads below, which can
    /// return null.
    /// </summary>
    protected Wrappers GetWrapperEntry(AnyPath anyPath, bool mustExist, TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemGetWrapperEntry(anyPath, mustExist, transactionSource, identitySource);

    /// <summary>
    /// Takes an EntryAccess where the next overload takes a bool mustExist; overload resolution
    /// picks between them by that third argument's type.
    /// </summary>
    protected Wrappers? TryGetWrapperEntry(AnyPath anyPath, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemTryGetWrapperEntry(anyPath, access, transactionSource, identitySource);

    protected Wrappers? TryGetWrapperEntry(AnyPath anyPath, bool mustExist, TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemTryGetWrapperEntry(anyPath, mustExist, transactionSource, identitySource);

    /// <summary>
    /// Virtual, so a derived system can change how a path is parsed into wrappers; prefetchEntry is
    /// passed through untouched.
    /// </summary>
    protected virtual Wrappers? TryParseWrapperEntry(AnyPath path, bool prefetchEntry, TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemTryParseWrapperEntry(path, prefetchEntry, transactionSource, identitySource);

    /// <summary>
    /// Returns the inner stream, which may be null, paired with the inner entry path, so callers
    /// must deconstruct both and check the stream before using it.
    /// </summary>
    protected (EntryStream?, EntryPath) Unwrap(AnyPath anyPath, TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemUnwrap(anyPath, transactionSource, identitySource);

    /// <summary>
    /// Unwraps an already open wrapper stream; the result is nullable, so a caller must handle a
    /// null inner stream.
    /// </summary>
    protected EntryStream? Unwrap(EntryStream wrapperEntryStream) => InnerSystemUnwrap(wrapperEntryStream);

    /// <summary>
    /// Virtual, unlike the two Unwrap overloads above, so only the version form of unwrapping can
    /// be replaced by a derived system.
    /// </summary>
    protected virtual AnyVersion Unwrap(AnyVersion anyVersion, TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemUnwrap(anyVersion, transactionSource, identitySource);

    /// <summary>
    /// Goes the opposite way from Unwrap: takes a stream of the inner system and returns the stream
    /// the wrapper hands out.
    /// </summary>
    protected virtual EntryStream Wrap(EntryStream innerEntryStream) => InnerSystemWrap(innerEntryStream);

    /// <summary>
    /// Static, so it reads no instance state and can't be overridden; the result is typed as
    /// TException, so a caller can throw it and keep the specific exception type.
    /// </summary>
    protected static TException Regular<TException>(TException exception) where TException : Exception => InnerSystemRegular(exception);

    /// <summary>
    /// An override that does not call base skips InnerSystemLightDispose entirely; the disposing
    /// flag is passed on as received.
    /// </summary>
    protected virtual void LightDispose(bool disposing) => InnerSystemLightDispose(disposing);

    /// <summary>
    /// Answers IServiceProvider requests; an override can add services and call base for the rest.
    /// </summary>
    public virtual object? GetService(Type serviceType) => InnerSystemGetService(serviceType);

    #endregion

    #region IComponentSystem9, IFileSystem9

    /// <summary>
    /// Each read calls the forwarder again; nothing is cached here, and the sequence itself may be
    /// null.
    /// </summary>
    public virtual IEnumerable<string>? SupportedProtocols => InnerSystemSupportedProtocols();

    public virtual IEnumerable<string>? SnapshotSupportedProtocols => InnerSystemSnapshotSupportedProtocols();

    public virtual void CheckConnection(AnyPath path, ConnectionCheckType checkType) => InnerSystemCheckConnection(path, checkType);

    /// <summary>
    /// Default values of optional parameters are fixed by the static type at the call site in C#,
    /// so an override declaring other defaults would behave differently depending on whether it is
    /// called through the wrapper or a derived reference.
    /// </summary>
    public virtual EntryPath TryParse(AnyPath path, bool prefetchEntry = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemTryParse(path, prefetchEntry, transactionSource, identitySource);

    public virtual IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetChildren(path, access, transactionSource, identitySource);

    /// <summary>
    /// Protected overloads like this take the file system to act on as an argument instead of using
    /// the one stored at construction.
    /// </summary>
    protected virtual IEnumerable<EntryPath> GetChildren(IFileSystem9 innerFileSystem, AnyPath path, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemGetChildren(innerFileSystem, path, access, transactionSource, identitySource);

    /// <summary>
    /// The tuple element names EntryPath and Versions are part of the signature that callers
    /// deconstruct by name.
    /// </summary>
    public virtual IEnumerable<(EntryPath EntryPath, ImmutableArray<EntryVersionInformation> Versions)> GetChildrenAndVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetChildrenAndVersions(path, access, transactionSource, identitySource);

    /// <summary>
    /// The nullable ImmutableArray lets the result be null, which is distinct from an empty array
    /// of versions.
    /// </summary>
    public virtual ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetVersions(path, access, transactionSource, identitySource);

    protected virtual ImmutableArray<EntryVersionInformation>? GetVersions(IFileSystem9 innerFileSystem, AnyPath path, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemGetVersions(innerFileSystem, path, access, transactionSource, identitySource);

    /// <summary>
    /// A plain question about the path; no transaction or identity is passed, unlike the other path
    /// operations.
    /// </summary>
    public virtual bool CanCreate(AnyPath path) => InnerSystemCanCreate(path);

    /// <summary>
    /// Nine optional parameters follow the path, so adding or reordering one would shift positional
    /// arguments at every call site; version, length and previousVersion default to null.
    /// </summary>
    public virtual EntryStream Create(AnyPath path, DateTime? version = null,
        EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File,
        EntryVersionAttributes attributes = EntryVersionAttributes.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null,
        ulong? length = null, EntryVersionInformation? previousVersion = null)
        => InnerSystemCreate(path, version, access, type, attributes, transactionSource, identitySource, length, previousVersion);

    protected virtual EntryStream Create(IFileSystem9 innerFileSystem, AnyPath path, DateTime? version, EntryAccess access, EntryVersionType type,
        EntryVersionAttributes attributes, TransactionSource? transactionSource, IdentitySource? identitySource,
        ulong? length, EntryVersionInformation? previousVersion)
        => InnerSystemCreate(innerFileSystem, path, version, access, type, attributes, transactionSource, identitySource, length, previousVersion);

    /// <summary>
    /// Opens for reading by default; version null is passed through as is.
    /// </summary>
    public virtual EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemOpen(path, version, access, transactionSource, identitySource);

    protected virtual EntryStream Open(IFileSystem9 innerFileSystem, AnyPath path, DateTime? version, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemOpen(innerFileSystem, path, version, access, transactionSource, identitySource);

    public virtual IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetForks(path, version, access, transactionSource, identitySource);

    /// <summary>
    /// Works on an already open EntryStream rather than a path, while OpenFork below locates the
    /// entry by path.
    /// </summary>
    public virtual EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null,
        ulong? length = null, EntryVersionInformation? previousVersion = null)
        => InnerSystemCreateFork(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion);

    protected virtual EntryStream CreateFork(IFileSystem9 innerFileSystem, EntryStream entryStream, EntryForkID entryFork, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource, ulong? length, EntryVersionInformation? previousVersion)
        => InnerSystemCreateFork(innerFileSystem, entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion);

    public virtual EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemOpenFork(path, entryFork, version, access, transactionSource, identitySource);

    /// <summary>
    /// recurse defaults to false, and access defaults to Write, unlike the Read default of the
    /// lookups above.
    /// </summary>
    public virtual void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemDelete(path, version, access, recurse, transactionSource, identitySource);

    protected virtual void Delete(IFileSystem9 innerFileSystem, AnyPath path, DateTime? version, EntryAccess access, bool recurse,
        TransactionSource? transactionSource, IdentitySource? identitySource)
        => InnerSystemDelete(innerFileSystem, path, version, access, recurse, transactionSource, identitySource);

    #endregion

    #region ICredentialFileSystem9, INetworkingFileSystem9, IProxyFileSystem9, IHostDiscoveryFileSystem9

    /// <summary>
    /// Reports whether operations on the path need a credential; SetCredentials below supplies
    /// them.
    /// </summary>
    public virtual bool DependsOnCredential(AnyPath path) => InnerSystemDependsOnCredential(path);

    public virtual void SetCredentials(ICredentialsSet credentials) => InnerSystemSetCredentials(credentials);

    /// <summary>
    /// The ! only quiets the compiler's nullable analysis; a null from InnerSystemGetNewCredential
    /// still reaches the caller unchanged.
    /// </summary>
    public virtual ICredential GetNewCredential(AnyPath path) => InnerSystemGetNewCredential(path)!;

    public virtual long? BytesPerSecond
    {
        // The getter and setter call two overloads of the same forwarder name, one with no
        // argument and one taking the new value.
        get => InnerSystemBytesPerSecond();
        // A null value is handed on as is.
        set => InnerSystemBytesPerSecond(value);
    }

    public virtual ConnectionAudit ConnectionAudit => InnerSystemConnectionAudit();

    /// <summary>
    /// Every timeout is optional and null when omitted, so a caller can set, for example, only
    /// readTimeout by naming it and pass null for the other three.
    /// </summary>
    public virtual void SetTimeout(TimeSpan? retryTimeout = null, TimeSpan? connectTimeout = null, TimeSpan? readTimeout = null, TimeSpan? writeTimeout = null)
        => InnerSystemSetTimeout(retryTimeout, connectTimeout, readTimeout, writeTimeout);

    /// <summary>
    /// The MTU value is passed through without any range check here.
    /// </summary>
    public virtual void SetMtu(int mtu) => InnerSystemSetMtu(mtu);

    public virtual void SetProxy(ProxyConfiguration proxyConfiguration) => InnerSystemSetProxy(proxyConfiguration);

    public virtual bool DiscoverHosts
    {
        get => InnerSystemDiscoverHosts();
        // Same getter/setter overload pattern as BytesPerSecond.
        set => InnerSystemDiscoverHosts(value);
    }

    #endregion

    #region ISpecialDirectoriesFileSystem9

    /// <summary>
    /// The ! here and on the directory members below only silences nullable warnings; a null from
    /// the forwarder is returned unchanged.
    /// </summary>
    public virtual EntryPath EditorRelativePath => InnerSystemEditorRelativePath()!;

    public virtual EntryPath ProductRelativePath => InnerSystemProductRelativePath()!;

    public virtual EntryPath ToolRelativePath => InnerSystemToolRelativePath()!;

    /// <summary>
    /// toolRelativePath defaults to null, which is passed through to the forwarder; the sibling
    /// directory getters below follow the same pattern.
    /// </summary>
    public virtual EntryPath GetLogDirectory(EntryPath toolRelativePath = null) => InnerSystemGetLogDirectory(toolRelativePath)!;

    public virtual EntryPath GetTempDirectory(EntryPath toolRelativePath = null) => InnerSystemGetTempDirectory(toolRelativePath)!;

    public virtual EntryPath GetFastTempDirectory(EntryPath toolRelativePath = null) => InnerSystemGetFastTempDirectory(toolRelativePath)!;

    public virtual EntryPath GetSpoolDirectory(EntryPath toolRelativePath = null) => InnerSystemGetSpoolDirectory(toolRelativePath)!;

    public virtual EntryPath GetCacheDirectory(EntryPath toolRelativePath = null) => InnerSystemGetCacheDirectory(toolRelativePath)!;

    public virtual EntryPath GetLockDirectory(EntryPath toolRelativePath = null) => InnerSystemGetLockDirectory(toolRelativePath)!;

    public virtual EntryPath GetRunDirectory(EntryPath toolRelativePath = null) => InnerSystemGetRunDirectory(toolRelativePath)!;

    public virtual EntryPath GetConfigurationDirectory(EntryPath toolRelativePath = null) => InnerSystemGetConfigurationDirectory(toolRelativePath)!;

    public virtual EntryPath GetLocalStorageDirectory(EntryPath toolRelativePath = null) => InnerSystemGetLocalStorageDirectory(toolRelativePath)!;

    /// <summary>
    /// The default product name is a compile-time constant embedded at each call site that omits
    /// the argument.
    /// </summary>
    public virtual EntryPath GetLegacyCommonApplicationDirectory(string productName = "GalrozaOne") => InnerSystemGetLegacyCommonApplicationDirectory(productName)!;

    public virtual EntryPath GetExtensionsDirectory(EntryPath toolRelativePath = null) => InnerSystemGetExtensionsDirectory(toolRelativePath)!;

    #endregion

    #region ITransactionFileSystem9

    /// <summary>
    /// With no transaction or identity given, both nulls are passed on as they are.
    /// </summary>
    public virtual bool Pending(TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemPending(transactionSource, identitySource);

    /// <summary>
    /// Commit and Rollback below take the same transaction and identity pair as Pending.
    /// </summary>
    public virtual void Commit(TransactionCommitOptions commitOptions = TransactionCommitOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemCommit(commitOptions, transactionSource, identitySource);

    public virtual void Rollback(TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemRollback(transactionSource, identitySource);

    /// <summary>
    /// Each element pairs a transaction source with its identity source, named so callers can
    /// deconstruct them.
    /// </summary>
    public virtual ImmutableArray<(TransactionSource TransactionSource, IdentitySource IdentitySource)> GetCommittedTransactions()
        => InnerSystemGetCommittedTransactions();

    #endregion

    #region IDriveFileSystem9

    /// <summary>
    /// Only the reference path is given; the forwarder determines which drives count as below it.
    /// </summary>
    public virtual IEnumerable<EntryPath> GetDrivesBelow(AnyPath referencePath,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetDrivesBelow(referencePath, transactionSource, identitySource);

    public virtual IEnumerable<DriveInformation> GetVolumes(TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetVolumes(transactionSource, identitySource);

    public virtual EntryPath? GetOwnerDrive(AnyPath referencePath,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetOwnerDrive(referencePath, transactionSource, identitySource);

    public virtual DriveInformation GetDriveInformation(AnyPath anyPath,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetDriveInformation(anyPath, transactionSource, identitySource)!;

    /// <summary>
    /// mountPath defaults to null, and the mount is temporary with read-write access unless stated
    /// otherwise.
    /// </summary>
    public virtual EntryPath MountVolume(VolumeID volumeID, EntryPath mountPath = null, EntryAccess access = EntryAccess.ReadWrite, bool temporary = true)
        => InnerSystemMountVolume(volumeID, mountPath, access, temporary);

    public virtual void UnmountVolume(EntryPath mountPath) => InnerSystemUnmountVolume(mountPath);

    /// <summary>
    /// The volume operations below are keyed by VolumeID rather than by path.
    /// </summary>
    public virtual string LoadEncryptionKey(VolumeID volumeID) => InnerSystemLoadEncryptionKey(volumeID);

    public virtual bool IsVolumeLocked(VolumeID volumeID) => InnerSystemIsVolumeLocked(volumeID);

    public virtual void LockVolume(VolumeID volumeID) => InnerSystemLockVolume(volumeID);

    /// <summary>
    /// The key string is passed on unchanged, and temporary defaults to true as with PlugVolume.
    /// </summary>
    public virtual void UnlockVolume(VolumeID volumeID, string encryptionKey, bool temporary = true)
        => InnerSystemUnlockVolume(volumeID, encryptionKey, temporary);

    public virtual bool IsVolumePlugged(VolumeID volumeID) => InnerSystemIsVolumePlugged(volumeID);

    public virtual void PlugVolume(VolumeID volumeID, bool temporary = true) => InnerSystemPlugVolume(volumeID, temporary);

    public virtual void UnplugVolume(VolumeID volumeID) => InnerSystemUnplugVolume(volumeID);

    #endregion

    #region IDisplayInformationFileSystem9, IPurgeFileSystem9

    /// <summary>
    /// preferredIconSize defaults to 16; a null cultureInfos is still passed through, since the !
    /// changes nothing at run time.
    /// </summary>
    public virtual EntryDisplayInformation GetDisplayInformation(AnyPath path, int preferredIconSize = 16,
        IdentitySource? identitySource = null, IEnumerable<CultureInfo>? cultureInfos = null)
        => InnerSystemGetDisplayInformation(path, preferredIconSize, identitySource, cultureInfos!)!;

    /// <summary>
    /// Returns a sequence of versions from the forwarder; purgeDate has no default and must be
    /// given, even as null.
    /// </summary>
    public virtual IEnumerable<AnyVersion> Purge(IEnumerable<AnyVersion> versions, DateTime? purgeDate,
        EntryAccess access = EntryAccess.ReadWrite,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemPurge(versions, purgeDate, access, transactionSource, identitySource)!;

    /// <summary>
    /// A null abort delegate is passed through unchanged, and the count of processed purges comes
    /// straight from the forwarder.
    /// </summary>
    public virtual int ProcessPendingPurges(DateTime? purgeDate = null, AbortDelegate? abort = null,
        EntryAccess access = EntryAccess.ReadWrite,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemProcessPendingPurges(purgeDate, abort!, access, transactionSource, identitySource);

    #endregion

    #region IAuditFileSystem9, INotifyFileSystem9

    public event EventHandler<IOEventArgs> DataWritten
    {
        // The accessors pass each handler to the forwarder instead of storing it in a backing
        // field here, so subscription state lives with InnerSystemAddDataWrittenAuditor and its
        // counterpart.
        add => InnerSystemAddDataWrittenAuditor(value);
        remove => InnerSystemRemoveDataWrittenAuditor(value);
    }

    public event EventHandler<IOEventArgs> DataRead
    {
        // DataRead subscribes through InnerSystemAddAuditor and InnerSystemRemoveAuditor, a
        // different pair from the DataWritten methods above.
        add => InnerSystemAddAuditor(value);
        remove => InnerSystemRemoveAuditor(value);
    }

    /// <summary>
    /// Raises data-written handling through the forwarder rather than invoking the event's handlers
    /// here.
    /// </summary>
    public virtual void OnDataWrittenWithHandler(IOEventArgs args) => InnerSystemOnDataWrittenWithHandler(args);

    public event EventHandler<NotifyFileSystem9EventArgs> EntryChanged
    {
        // Like the other events, add and remove go to a forwarder pair.
        add => InnerSystemAddEntryChanged(value);
        remove => InnerSystemRemoveEntryChanged(value);
    }

    /// <summary>
    /// useQueue defaults to true; the result reports whether listening started for the path.
    /// </summary>
    public virtual bool Listen(AnyPath anyPath, bool recursive, bool useQueue = true) => InnerSystemListen(anyPath, recursive, useQueue);

    public virtual void PauseListen() => InnerSystemPauseListen();

    /// <summary>
    /// This overload stops one path and returns a bool, while the parameterless overload below
    /// stops all listening and returns nothing.
    /// </summary>
    public virtual bool StopListen(AnyPath anyPath) => InnerSystemStopListen(anyPath);

    public virtual void StopListen() => InnerSystemStopListen();

    public virtual void ResumeListen() => InnerSystemResumeListen();

    #endregion

    #region IAttributesFileSystem9, IVersionFileSystem9, ICacheFileSystem9, IOwnerFileSystem9

    /// <summary>
    /// Both attribute masks default to None, so attributes are only added or removed when a caller
    /// passes them; the two times default to null.
    /// </summary>
    public virtual void SetVersionAttributes(AnyPath path, DateTime? version = null,
        EntryVersionAttributes removeAttributes = EntryVersionAttributes.None, EntryVersionAttributes setAttributes = EntryVersionAttributes.None,
        DateTime? lastWriteTime = null, DateTime? creationTime = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemSetVersionAttributes(path, version, removeAttributes, setAttributes, lastWriteTime, creationTime, transactionSource, identitySource);

    public virtual ImmutableArray<EntryVersionEvent>? GetLatestVersionEvent(AnyPath path,
        EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemGetLatestVersionEvent(path, access, transactionSource, identitySource);

    /// <summary>
    /// RefreshCache and SetCacheContext pass their argument on without validation.
    /// </summary>
    public virtual void RefreshCache(AnyPath directoryPath) => InnerSystemRefreshCache(directoryPath);

    public virtual void SetCacheContext(string contextID) => InnerSystemSetCacheContext(contextID);

    /// <summary>
    /// Owner is untyped object; the ! silences the nullable warning on the forwarder's result.
    /// </summary>
    public virtual object GetOwner(AnyPath path) => InnerSystemGetOwner(path)!;

    public virtual void SetOwner(AnyPath path, object owner) => InnerSystemSetOwner(path, owner);

    #endregion

    #region ICopyFileSystem9

    /// <summary>
    /// Maps to InnerSystemMove, without the Try prefix, and returns its bool result.
    /// </summary>
    public virtual bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemMove(sourcePath, targetPath, options, transactionSource, identitySource);

    /// <summary>
    /// TryMoveTo and TryMoveFrom take the other file system as IFileSystem9, while the copy methods
    /// below take IComponentSystem9.
    /// </summary>
    public virtual bool TryMoveTo(AnyPath sourcePath, IFileSystem9 targetFileSystem, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemMoveTo(sourcePath, targetFileSystem, targetPath, options, transactionSource, identitySource);

    public virtual bool TryMoveFrom(IFileSystem9 sourceFileSystem, AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemMoveFrom(sourceFileSystem, sourcePath, targetPath, options, transactionSource, identitySource);

    /// <summary>
    /// Null sourceVersions and callback reach InnerSystemTryCopy as null; the ! affects only the
    /// compiler's nullable analysis.
    /// </summary>
    public virtual bool TryCopy(AnyPath sourcePath, DateTime?[]? sourceVersions, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemTryCopy(sourcePath, sourceVersions!, targetPath, options, callback!, transactionSource, identitySource);

    public virtual bool TryCopyTo(AnyPath sourcePath, DateTime?[]? sourceVersions, IComponentSystem9 targetFileSystem, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemTryCopyTo(sourcePath, sourceVersions!, targetFileSystem, targetPath, options, callback!, transactionSource, identitySource);

    public virtual bool TryCopyFrom(IComponentSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemTryCopyFrom(sourceFileSystem, sourcePath, sourceVersions!, targetPath, options, callback!, transactionSource, identitySource);

    #endregion

    #region INameFileSystem9

    /// <summary>
    /// May return null, as the nullable return type allows.
    /// </summary>
    public virtual string? GetCreatableEntryName(AnyPath parentFolderPath, string rawEntryName)
        => InnerSystemGetCreatableEntryName(parentFolderPath, rawEntryName);

    public virtual EntryPath? GetCreatablePath(EntryPath path) => InnerSystemGetCreatablePath(path);

    /// <summary>
    /// GetCorrectPathCase declares a non-null result but passes on whatever
    /// InnerSystemGetCorrectPathCase returns.
    /// </summary>
    public virtual EntryPath GetCorrectPathCase(EntryPath path) => InnerSystemGetCorrectPathCase(path)!;

    public virtual int GetMaximumPathLength(AnyPath path) => InnerSystemGetMaximumPathLength(path);

    /// <summary>
    /// The parent path is passed so the forwarder can compare names by that parent's rules;
    /// GetNameHashCode below takes the same parent.
    /// </summary>
    public virtual int CompareNames(AnyPath parent, string aName, string bName) => InnerSystemCompareNames(parent, aName, bName);

    public virtual int GetNameHashCode(AnyPath parent, string name) => InnerSystemGetNameHashCode(parent, name);

    #endregion

    #region IBatchFileSystem9, IChangeBlockFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IAtomicFileSystem, IResilientChangeTrackingFileSystem

    /// <summary>
    /// Re-read on each access; nothing is cached.
    /// </summary>
    public virtual int BatchSize => InnerSystemBatchSize();

    public virtual string? GetBatchID(AnyPath path) => InnerSystemGetBatchID(path);

    /// <summary>
    /// Returns an ImmutableArray of paths built by the forwarder from the requested paths.
    /// </summary>
    public virtual ImmutableArray<EntryPath> TryPreload(IEnumerable<AnyPath> paths, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemTryPreload(paths, transactionSource, identitySource);

    /// <summary>
    /// Each tuple pairs a path with its full content as a byte array.
    /// </summary>
    public virtual bool TryWrite(IEnumerable<(AnyPath path, byte[] content)> files, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemTryWrite(files, access, transactionSource, identitySource);

    public virtual bool TryDelete(IEnumerable<AnyPath> paths, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemTryDelete(paths, access, transactionSource, identitySource);

    /// <summary>
    /// Maps to InnerSystemLoadDirectoriesChildren; recursionDepth is passed through unchecked, and
    /// a null result is allowed.
    /// </summary>
    public virtual IEnumerable<IGrouping<EntryPath, EntryPath>>? TryLoadDirectoriesChildren(IEnumerable<EntryPath> directories, int recursionDepth,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => InnerSystemLoadDirectoriesChildren(directories, recursionDepth, transactionSource, identitySource);

    /// <summary>
    /// The tuple's LastWriteTime and Checksum may each be null.
    /// </summary>
    public virtual (DateTime? LastWriteTime, string? Checksum) GetReferenceVersion(EntryPath sourcePath) => InnerSystemGetReferenceVersion(sourcePath);

    public virtual void SetReferenceVersion(EntryPath path, DateTime version) => InnerSystemSetReferenceVersion(path, version);

    public virtual int WriteFragmentSize => InnerSystemWriteFragmentSize();

    /// <summary>
    /// The ! silences the nullable warning on the report from the forwarder.
    /// </summary>
    public virtual FileSystemCheckReport Check(FileSystemCheckOptions options) => InnerSystemCheck(options)!;

    /// <summary>
    /// CanWriteAtOnce answers for one path and WriteAtOnce performs it.
    /// </summary>
    public virtual bool CanWriteAtOnce(AnyPath path) => InnerSystemCanWriteAtOnce(path);

    /// <summary>
    /// The new content is produced by the caller's delegate, which receives a Stream to write into.
    /// </summary>
    public virtual void WriteAtOnce(AnyPath path, EntryAccess access, Action<Stream> writeNewContent, IdentitySource? identitySource)
        => InnerSystemWriteAtOnce(path, access, writeNewContent, identitySource);

    /// <summary>
    /// The nullable bool is passed through, so null is a third value distinct from true and false.
    /// </summary>
    public virtual void CheckComponent(EntryPath sourcePath, bool? value) => InnerSystemCheckComponent(sourcePath, value);

    #endregion
}
