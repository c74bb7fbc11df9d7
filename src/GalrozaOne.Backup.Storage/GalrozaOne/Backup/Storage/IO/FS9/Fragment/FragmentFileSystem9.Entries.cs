using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Events;
using GalrozaOne.Exceptions;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using GalrozaOne.Values;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IServiceProvider, IPurgeFileSystem9, IAuditFileSystem9, IAttributesFileSystem9, ICopyFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IBatchFileSystem9
{
    public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.ReadWrite, bool recurse = false, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        CreateDeletedMarker(GetExistingEntry(path, transactionSource, identitySource), version, transactionSource, identitySource);
    }

    protected override EntryPath TryParsePath(string literal)
    {
        return base.TryParsePath(literal);
    }

    private FragmentEntry ResolveEntry(AnyPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var entryPath = TryParse(path, false, transactionSource, identitySource);
        // Falls back to a synthesized directory entry without creating anything, so a path with no
        // stored entry still resolves when its parent folders exist; null when an ancestor has no
        // backing folder.
        return entryPath as FragmentEntry ?? GetOrCreateDirectoryEntry(entryPath, false, transactionSource, identitySource);
    }

    private FragmentEntry GetExistingEntry(AnyPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Prefetch is requested here so that a FragmentEntry comes back only when the entry is
        // actually stored.
        var entryPath = TryParse(path, true, transactionSource, identitySource);
        return entryPath as FragmentEntry
            ?? throw new FileSystem9EntryNotFoundException("Entry does not exist", GetEntryPath(path));
    }

    public override EntryPath TryParse(AnyPath path, bool prefetchEntry = false, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        return base.TryParse(path, prefetchEntry, transactionSource, identitySource);
    }

    /// <summary>
    /// Recursive method to look for entry (because directories might not exist physically)
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="create">if set to <c>true</c> [create].</param>
    /// <returns></returns>
    private FragmentEntry? GetOrCreateDirectoryEntry(EntryPath path, bool create, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // An empty path is the root, which ends the recursion.
        if (path.Length == 0)
            return rootEntry;
        var fragmentEntry = path as FragmentEntry;
        // An entry that already knows its backing folder needs no lookup or creation.
        if (fragmentEntry?.FullBackingDirectoryPath != null)
            return fragmentEntry;
        // Resolves ancestors first, so each missing level of a deep path is created top-down
        // before its child is built.
        var parentEntry = GetOrCreateDirectoryEntry(path.GetParent(), create, transactionSource, identitySource);
        if (parentEntry?.FullBackingDirectoryPath == null)
        {
            // When creating, a missing parent backing folder at this point means the recursion
            // failed to create it, which is treated as an internal inconsistency rather than a
            // not-found case.
            if (create)
                throw new MisconceptionException((ExceptionCode)"E0334");
            return null;
        }

        // Only the short backing name is used; the directory suffix is appended so a folder never
        // collides with a file of the same logical name in the backing store.
        var extendedName = BuildBackingName(path.Name).Item1;
        extendedName += ".folder";
        var entryPath = parentEntry.FullBackingDirectoryPath / extendedName;
        if (create)
        {
            // Double-checked existence test: the first check avoids taking syncRoot when the
            // backing folder is already there, the second inside the lock stops two threads from
            // both creating it.
            if (!GetInnerFileSystem().Exists(entryPath, EntryAccess.Read, TransactionSource.None, null))
                lock (syncRoot)
                    if (!GetInnerFileSystem().Exists(entryPath, EntryAccess.Read, TransactionSource.None, null))
                    {
                        // Creation goes through this file system's own CreateDirectory so the
                        // backing folder is set up the same way as any user-created directory; a
                        // concurrent creator winning the race raises AlreadyExists, which is
                        // ignored because the folder now exists either way.
                        try { FileSystem9Extensions.CreateDirectory(this, parentEntry / path.Name, null, EntryAccess.ReadWrite, TransactionSource.None, identitySource); }
                        catch (FileSystem9EntryAlreadyExistsException) { }
                    }
        }

        // fake a file entry
        return new FragmentEntry(path.Name, entryPath, null, parentEntry);
    }

    protected override EntryPath? TryPrefetchEntry(EntryPath entryPath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        return FindEntry(entryPath, transactionSource, identitySource);
    }

    private FragmentEntry? FindEntry(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
    {
        Log9.WriteDebug($"FragmentFS9.FindEntry for {entryPath}");
        if (entryPath.Length == 0)
            return rootEntry;
        var fragmentEntry = entryPath as FragmentEntry;
        if (fragmentEntry != null)
            return fragmentEntry;
        var parentDirectoryEntry = GetOrCreateDirectoryEntry(entryPath.GetParent(), false, transactionSource, identitySource);
        if (parentDirectoryEntry == null)
            return null;
        return FindChildEntry(parentDirectoryEntry, entryPath.Name, transactionSource, identitySource);
    }

    /// <summary>
    /// Finds an entry child of a directoryEntry.
    /// </summary>
    /// <param name="directoryEntry">The directory entry.</param>
    /// <param name="name">The name.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <returns>
    ///   entry or null
    /// </returns>
    private FragmentEntry? FindChildEntry(FragmentEntry? directoryEntry, string name, TransactionSource transactionSource, IdentitySource identitySource)
    {
        try
        {
            (var shortName, var onlyDirectories) = BuildBackingName(name);
            // Comparison is on the backing short name, not the logical name, so the lookup matches
            // stored names; the first match wins.
            return EnumerateChildEntries(directoryEntry, n => n == shortName, transactionSource, identitySource).FirstOrDefault();
        }
        catch (FileSystem9EntryNotFoundException) { }
        return null;
    }

    internal FragmentEntryVersionAttributes? ReadVersionAttributes(FragmentEntryVersionInformation? fragmentEntryVersionInformation, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var fragmentEntryForks = fragmentEntryVersionInformation!.GetForks();
        // Only a fork named "attributes" holds them; no such fork yields null, and more than one
        // throws from SingleOrDefault.
        var fragmentEntryFork = fragmentEntryForks.SingleOrDefault(e => e.Name == "attributes");
        return fragmentEntryFork == null ? null : serializer.SafeDeserialize<FragmentEntryVersionAttributes>(CreateForkStream(fragmentEntryVersionInformation.Entry, fragmentEntryFork, transactionSource, identitySource));
    }

    public void SetVersionAttributes(AnyPath path, DateTime? version = null, EntryVersionAttributes removeAttributes = default, EntryVersionAttributes setAttributes = default, DateTime? lastWriteTime = null, DateTime? creationTime = null, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        var parameterTypes = new[] { typeof(AnyPath), typeof(DateTime?), typeof(EntryVersionAttributes), typeof(EntryVersionAttributes), typeof(DateTime?), typeof(DateTime?), typeof(TransactionSource), typeof(IdentitySource) };
        AdviceInvoker.ProceedWithArgs(this, new object[] { path, version, removeAttributes, setAttributes, lastWriteTime, creationTime, transactionSource, identitySource },
            typeof(FragmentFileSystem9).GetMethod("SetVersionAttributes", parameterTypes).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("SetVersionAttributes2", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("InvokeSetVersionAttributes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    public override bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = 0, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        var entry = TryParse(sourcePath, true, transactionSource, identitySource) as FragmentEntry;

        // The source must exist and the target parent must have a backing folder; otherwise
        // nothing is moved and false is returned.
        if (entry == null) return false;
        var targetParent = TryParse(GetEntryPath(targetPath).GetParent(), true, transactionSource, identitySource) as FragmentEntry;
        if (targetParent?.FullBackingDirectoryPath == null) return false;
        // The logical move happens first; backing folders and version files follow afterwards, and
        // a failure part-way returns false without undoing the moves already done.
        if (!base.TryMove(sourcePath, targetPath, options, transactionSource, identitySource)) return false;

        // Materialized before moving anything, so the enumeration does not read backing paths that
        // the moves below are changing.
        var source2TargetEntries = GetVersionBackings(entry, GetEntryPath(targetPath), transactionSource, identitySource).List();
        foreach (var source2Target in source2TargetEntries)
        {
            var (source, target) = source2Target;
            if (GalrozaOne.Reflection.ServiceProviderUtility.AsService<ICopyFileSystem9>(GetInnerFileSystem())?.TryMove(entry?.FullBackingDirectoryPath / source.Name, targetParent.FullBackingDirectoryPath / target.Name) != true)
                return false;
        }
        return true;
    }

#if false // an older form of GetVersionBackings, which its callers use
    private IEnumerable<(EntryPath source, EntryPath target)> EnumerateVersionPaths(FragmentEntry entry, EntryPath targetPath, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // The folder pair comes first, so a directory's backing folder moves before its version
        // files.
        if (entry.FullBackingDirectoryPath != null)
            yield return (entry.FullBackingDirectoryPath, GetOrCreateDirectoryEntry(targetPath, false, transactionSource, identitySource)!.FullBackingDirectoryPath!);

        foreach (var versionInformation in entry.VersionInformations)
        {
            var relatedVersionInformation = versionInformation.GetPartialVersionInformation(transactionSource, identitySource);
            // Versions with no partial information, no backing file or no target fork are skipped
            // rather than failing the move.
            if (relatedVersionInformation == null) continue;
            var source = relatedVersionInformation.Entry.FullBackingFilePath;
            if (source == null) continue;
            var target = GetEntryVersionForkFileSystem(targetPath, versionInformation.Version, relatedVersionInformation.VersionFormat, transactionSource, identitySource);
            if (target == null) continue;
            yield return (source, target.Entry);
        }
    }

#endif

    public object GetService(Type serviceType)
    {
        return ResolveService(serviceType);
    }

    #region Events
    private void RaisePhysicalEvent(long sizeIncrement)
    {
        EventUtility.Raise(ioEventHandler, this, IOEvent.FromPhysical(sizeIncrement));
    }

    /// <summary>
    /// The delegate form skips computing the size when nobody listens, which matters when computing
    /// it is costly.
    /// </summary>
    private void RaisePhysicalEvent(Func<long> sizeIncrement)
    {
        if (ioEventHandler == null)
            return;
        EventUtility.Raise(ioEventHandler, this, IOEvent.FromPhysical(sizeIncrement()));
    }

    /// <summary>
    /// Secondary events go to the end-of-IO handler instead of the per-operation handler.
    /// </summary>
    private void RaiseSecondaryPhysicalEvent(long sizeIncrement)
    {
        EventUtility.Raise(ioEndedHandler, this, IOEvent.FromPhysical(sizeIncrement));
    }

    private void RaiseSecondaryLogicalEvent(long sizeIncrement)
    {
        EventUtility.Raise(ioEndedHandler, this, IOEvent.FromLogical(sizeIncrement));
    }

    private void RaiseLogicalEvent(long sizeIncrement)
    {
        EventUtility.Raise(ioEventHandler, this, IOEvent.FromLogical(sizeIncrement));
    }
    #endregion

    /// <summary>
    /// The size of written fragments, and the size up to which data stays in the version file (from the parameters).
    /// </summary>
    public int WriteFragmentSize => GetFragmentSize();
    public int? ImmediateFragmentSize => GetImmediateFragmentSize();

    #region Find

    /// <summary>
    /// Enumerates the entries.
    /// </summary>
    /// <param name="directoryEntry">The directory entry.</param>
    /// <param name="filterName">Name of the filter.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <returns></returns>
    private IEnumerable<FragmentEntry> EnumerateChildEntries(FragmentEntry directoryEntry, Func<string, bool> filterName, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var fullBackingDirectoryPath = directoryEntry.FullBackingDirectoryPath;
        // A directory with no backing folder has no stored children, so it yields an empty list
        // instead of failing.
        if (fullBackingDirectoryPath == null) return Array.Empty<FragmentEntry>();
        var paths = GetChildPathsOrEmpty(directoryEntry, fullBackingDirectoryPath, transactionSource, identitySource);
        return EnumerateChildEntries(directoryEntry, paths, filterName, transactionSource, identitySource);
    }

    /// <summary>
    /// Enumerates the entries backed by provided paths.
    /// This is the recompose function.
    /// </summary>
    /// <param name="directoryEntry">The directory entry.</param>
    /// <param name="paths">The paths.</param>
    /// <param name="filterName">Name of the filter.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource"></param>
    /// <returns></returns>
    private IEnumerable<FragmentEntry> EnumerateChildEntries(FragmentEntry directoryEntry, IEnumerable<EntryPath> paths, Func<string, bool> filterName, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // The name cache is prepared for this directory only while the entries are being built and
        // is released on leaving the block.
        using (var directoryNameCache = nameCache.PrepareDirectory(directoryEntry))
        {
            // Name filtering runs before batch resolution and the entry map, so those steps only
            // see matching names.
            var names = GetPossibleVersions(paths, filterName).List();

            names = ResolveBatchEntries(directoryEntry, names, filterName, transactionSource, identitySource);

            var entryExtraInformationDictionary = BuildEntryMap(directoryEntry.FullBackingDirectoryPath, names, directoryNameCache, transactionSource, identitySource);

            var entries = new List<FragmentEntry>();
            // Null map values are names that could not be turned into an entry; they are dropped
            // rather than recomposed.
            entries.AddRange(entryExtraInformationDictionary.Values.Where(nei => nei != null).Select(node => CreateEntry(node, directoryEntry)));
            // Entries are built eagerly and returned read-only, so the result stays valid after
            // the cache scope ends.
            return new ReadOnlyListWrapper<FragmentEntry>(entries);
        }
    }

    #endregion
}
