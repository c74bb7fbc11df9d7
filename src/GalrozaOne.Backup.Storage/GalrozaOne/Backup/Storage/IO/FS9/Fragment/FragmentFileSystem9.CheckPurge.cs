using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Threading;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// Checks and purges: the directory walk, the contexts that the parallel and LINQ callers hand on, and the purge steps
/// that the purge scripts name.
/// </summary>
partial class FragmentFileSystem9
{
    #region checking

    /// <summary>
    /// Checks the backing folders below the given entry: the versions of each folder, its links and its orphans.
    /// </summary>
    private IEnumerable<FileSystemCheck> CheckDirectory(FragmentEntry entry, FileSystemCheckOptions options)
    {
        var now = options.Now ?? GalrozaOne.Time.Now.DateTimeUtc;
        var since = options.Since ?? DateTime.MinValue;
        var path = entry.FullBackingDirectoryPath ?? GetOrCreateDirectoryEntry(entry, false, null, null)?.FullBackingDirectoryPath;
        if (path is null)
            return Array.Empty<FileSystemCheck>();
        return CheckChildren(path, now, since, new MemoryCache<string, bool>(1000), options);
    }

    /// <summary>
    /// Tells whether the versions of a folder are wrapped by a link file ("@").
    /// </summary>
    private static bool CanWrap(ICollection<EntryPath> children, EntryPath? links) => links is not null && children.Contains(links);

    /// <summary>
    /// Checks the version files of a folder that no link file wraps: the ones left unwritten for too long are removed.
    /// </summary>
    private IEnumerable<FileSystemCheck> CheckOrphanFiles(EntryPath path, ICollection<EntryPath> versions, FileSystemCheckOptions options)
    {
        var now = options.Now ?? GalrozaOne.Time.Now.DateTimeUtc;
        foreach (var version in versions)
        {
            if (options.Abort())
                yield break;
            foreach (var check in DeleteOrphanFragments(version, now, TimeSpan.FromDays(7), options))
                yield return check;
        }
    }

    /// <summary>
    /// Tells whether a fork holds fragments written with encryption.
    /// </summary>
    private static bool HasEncryptedFragments(FragmentEntryFork? fork) =>
        fork?.EncryptionInformation?.Algorithm != null && fork.FragmentReferences?.Any(r => r?.FragmentSignature != null) == true;

    private sealed partial class PathMarkTracker
    {
        /// <summary>
        /// Tells whether the path is marked (while it stays in the cache).
        /// </summary>
        public bool IsMarked(EntryPath path) => pathCache.TryGet(path, out var marked) && marked;
    }

    /// <summary>
    /// What the directory loader hands to its selectors.
    /// </summary>
    private sealed class DirectoryLoadContext
    {
        public FragmentFileSystem9 owner;
        public TransactionSource? transactionSource;
        public IdentitySource? identitySource;

        public FragmentEntry GetEntry(EntryPath path) => owner.GetEntry(path, transactionSource, identitySource);
    }

    /// <summary>
    /// What the link check hands to its filters.
    /// </summary>
    private sealed class CheckContext
    {
        public FragmentFileSystem9 owner;
        public DateTime cutoffTime;
        public ICache<string, bool> checkCache;
        public FileSystemCheckOptions checkOptions;
        public ISet<EntryPath> excludedPaths;

        public bool IsRecent(EntryPath path) => owner.IsRecent(path, cutoffTime);

        public bool IsUnchecked(EntryPath path) => owner.IsUnchecked(path, checkCache, checkOptions, excludedPaths);
    }

    /// <summary>
    /// Selectors over entries, made once.
    /// </summary>
    private sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new();

        public readonly Func<FragmentEntry, EntryPath> GetBackingDirectoryPath = e => e.FullBackingDirectoryPath;

        public readonly Func<FragmentEntry, bool> HasBackingDirectoryPath = e => e.FullBackingDirectoryPath is not null;
    }

    #endregion

    #region purging

    /// <summary>
    /// What the parallel purge of pending scripts shares between its workers.
    /// </summary>
    private sealed class EntryCountContext
    {
        public FragmentFileSystem9 owner;
        public EntryAccess entryAccess;
        public AbortDelegate? abortCheck;
        public TransactionSource? transactionSource;
        public IdentitySource? identitySource;
        public PathMarkTracker tracker;
        public HashSet<string> visitedNames;

        /// <summary>
        /// Processes one purge script, giving the number of purged versions.
        /// </summary>
        public int CountEntries(EntryPath scriptFile) =>
            owner.CountEntries(scriptFile, visitedNames, entryAccess, tracker, abortCheck, transactionSource, identitySource);
    }

    /// <summary>
    /// Purges a version named by a purge script (its backing path, '/'-separated).
    /// </summary>
    /// <returns><c>true</c> if the version was removed by this call</returns>
    private bool PurgeVersion(string version, EntryAccess access, PathMarkTracker deletedVersions, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        if (string.IsNullOrEmpty(version))
            return false;
        return PurgeInnerVersion(EntryPath.Relative(version.Split('/')), access, deletedVersions, transactionSource, identitySource);
    }

    /// <summary>
    /// Removes the backing file of a version, once.
    /// </summary>
    private bool PurgeInnerVersion(EntryPath versionPath, EntryAccess access, PathMarkTracker deletedVersions, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        if (!deletedVersions.TryMark(versionPath))
            return false;
        return GetInnerFileSystem().TryRemove(versionPath, access, false, transactionSource, identitySource);
    }

    /// <summary>
    /// Removes a fragment file.
    /// </summary>
    private void PurgeFragment(EntryPath? fragmentPath, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        if (fragmentPath is null)
            return;
        GetInnerFileSystem().TryRemove(fragmentPath, access, false, transactionSource, identitySource);
    }

    /// <summary>
    /// Removes a fragment file named by a purge script (fragments/h1/h2/hash/file).
    /// </summary>
    private void PurgeFragment(string h1, string h2, string hash, string fileName, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
        => PurgeFragment(EntryPath.Relative(FragmentsDirectoryName, h1, h2, hash, fileName), access, transactionSource, identitySource);

    #endregion
}
