/*
 * Declares the overridable entry points of the generic file system. Each one forwards its
 * arguments to a matching …Core method, so a derived system can replace one step while the Core
 * version stays callable from its override. The only argument rewriting is in the three copy
 * methods, which turn a null version array into a one-element array holding null. CanCreate is
 * built on AcceptsPath, so overriding AcceptsPath also changes what can be created unless
 * CanCreate is overridden too. CreateFork and OpenFork assert a non-null Core result with the
 * null-forgiving operator, while their non-main-data counterparts keep the nullable type.
 */
using System.Collections.Immutable;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// The members of <see cref="FileSystem9{TEntry}"/> that derived systems override or call; each
/// defaults to its "…Core" implementation.
/// </summary>
public abstract partial class FileSystem9<TEntry>
{
    /// <summary>
    /// The type a system must be of to copy or move entries directly with this one (its own type by default).
    /// </summary>
    protected virtual Type CopyFrom => GetCopyFromCore();

    /// <summary>
    /// The names of the other system types this one copies from; none by default.
    /// </summary>
    protected virtual IEnumerable<string> CopyFromTypes => GetCopyFromTypesCore();

    /// <summary>
    /// Decides whether a path belongs to this system, and is the default test for CanCreate as
    /// well.
    /// </summary>
    public virtual bool AcceptsPath(AnyPath path) => AcceptsPathCore(path);

    /// <summary>
    /// Goes through the virtual AcceptsPath, not AcceptsPathCore, so an overridden acceptance rule
    /// applies here too.
    /// </summary>
    public virtual bool CanCreate(AnyPath path) => AcceptsPath(path);

    /// <summary>
    /// Overrides the abstract member of the component system, so every file system answers version
    /// queries through GetVersionsCore.
    /// </summary>
    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => GetVersionsCore(path, access, transactionSource, identitySource);

    /// <summary>
    /// Returns each child path paired with its versions in one pass, instead of one GetVersions
    /// call per child.
    /// </summary>
    public virtual IEnumerable<(EntryPath EntryPath, ImmutableArray<EntryVersionInformation> Versions)> GetChildrenAndVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => GetChildrenWithVersionsCore(path, access, transactionSource, identitySource);

    /// <summary>
    /// Gets the entry path from the given path.
    /// </summary>
    /// <exception cref="ArgumentException">If the path holds no information</exception>
    public EntryPath GetEntryPath(AnyPath path) => GetEntryPathCore(path);

    /// <summary>
    /// The length and previous version are optional and are passed to the Core method unchanged.
    /// </summary>
    public virtual EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null,
        ulong? length = null, EntryVersionInformation? previousVersion = null)
        => CreateForkCore(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion)!;

    /// <summary>
    /// Hook for forks other than the main data fork, and may return null, unlike CreateFork.
    /// </summary>
    protected virtual EntryStream? CreateNonMainDataFork(EntryStream? stream, EntryForkID forkID, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource, ulong? length, EntryVersionInformation? previousVersion)
        => CreateNonMainDataForkCore(stream, forkID, access, transactionSource, identitySource, length, previousVersion);

    /// <summary>
    /// The version defaults to null and is forwarded as given, so the Core method decides which
    /// version a null means.
    /// </summary>
    public virtual EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => OpenForkCore(path, entryFork, version, access, transactionSource, identitySource)!;

    /// <summary>
    /// Counterpart of OpenFork for non-main-data forks, with the same arguments but a nullable
    /// result.
    /// </summary>
    protected virtual EntryStream? OpenNonMainDataFork(AnyPath path, EntryForkID forkID, DateTime? version, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource)
        => OpenNonMainDataForkCore(path, forkID, version, access, transactionSource, identitySource);

    /// <summary>
    /// Marks the exception as regular (an expected outcome, not a failure of the file system).
    /// </summary>
    protected static TException Regular<TException>(TException ex) where TException : Exception => RegularCore(ex);

    /// <summary>
    /// A null version array becomes a one-element array holding null, so the Core method always
    /// gets at least one element. For example, TryCopy(a, null, b) passes { null }.
    /// </summary>
    public virtual bool TryCopy(AnyPath sourcePath, DateTime?[]? sourceVersions, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => TryCopyCore(sourcePath, sourceVersions ?? [null], targetPath, options, callback, transactionSource, identitySource);

    /// <summary>
    /// Copies into another component system by calling CopyToCore, with the same null-to-{ null }
    /// rule for versions.
    /// </summary>
    public virtual bool TryCopyTo(AnyPath sourcePath, DateTime?[]? sourceVersions, IComponentSystem9 targetFileSystem, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => CopyToCore(sourcePath, sourceVersions ?? [null], targetFileSystem, targetPath, options, callback, transactionSource, identitySource);

    /// <summary>
    /// Copy with this system as the target and another as the source. A null version array again
    /// becomes { null }.
    /// </summary>
    public virtual bool TryCopyFrom(IComponentSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => TryCopyFromCore(sourceFileSystem, sourcePath, sourceVersions ?? [null], targetPath, options, callback, transactionSource, identitySource);

    /// <summary>
    /// Unlike the copy methods, the move methods take no version array and no callback.
    /// </summary>
    public virtual bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => TryMoveCore(sourcePath, targetPath, options, transactionSource, identitySource);

    /// <summary>
    /// Forwards to MoveFromCore with the target system, which is typed as a file system here, where
    /// TryCopyTo accepts any component system.
    /// </summary>
    public virtual bool TryMoveTo(AnyPath sourcePath, IFileSystem9 targetFileSystem, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => MoveFromCore(sourcePath, targetFileSystem, targetPath, options, transactionSource, identitySource);

    /// <summary>
    /// Move with this system as the target. The source must be a file system, not just a component
    /// system.
    /// </summary>
    public virtual bool TryMoveFrom(IFileSystem9 sourceFileSystem, AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => TryMoveFromCore(sourceFileSystem, sourcePath, targetPath, options, transactionSource, identitySource);
}
