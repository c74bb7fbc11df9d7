/*
 * Walks and validates a fragment file system's stored entries and maps an entry's backing files to
 * new locations. CheckChildren goes two levels below a path in the inner file system, yields the
 * version checks for each grandchild, and tries to remove grandchildren that produced checks, then
 * their parents, then the path itself. GetVersionBackings pairs each version backing file, folder
 * backing directory and info file of an entry with a destination under the parent's backing
 * directory. The other members forward to checking and resolving helpers.
 */
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System.Linq;
// ReSharper disable once CheckNamespace
namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// Checking
/// </summary>
partial class FragmentFileSystem9
{
    private FragmentEntry GetEntry(EntryPath path, TransactionSource? transactionSource, IdentitySource? identitySource) =>
        ResolveEntry(path, transactionSource, identitySource);

    /// <summary>
    /// The cutoff is inclusive: a write exactly at cutoffTime counts as recent.
    /// </summary>
    private bool IsRecent(EntryPath path, DateTime cutoffTime) =>
        GetLatestWriteTime(path) >= cutoffTime;

    /// <summary>
    /// True when the cache-backed check reports false for this path.
    /// </summary>
    private bool IsUnchecked(EntryPath path, ICache<string, bool> checkCache, FileSystemCheckOptions checkOptions,
        ISet<EntryPath> excludedPaths) =>
        !CheckCachedEntry(checkCache, path, checkOptions, excludedPaths);

    /// <summary>
    /// The action runs on every change event of the stream; sender and event arguments are ignored.
    /// </summary>
    private static void Schedule(FragmentStream stream, Action action) =>
        stream.AddChangedHandler((sender, e) => action());

    private int CountEntries(EntryPath path, HashSet<string> visitedNames, EntryAccess entryAccess, PathMarkTracker tracker,
        AbortDelegate abortCheck, TransactionSource? transactionSource, IdentitySource? identitySource) =>
        ProcessPurgeFile(path, visitedNames, entryAccess, tracker, abortCheck, transactionSource, identitySource);

    private IEnumerable<FileSystemCheck> CheckMissingDataFiles(ICollection<EntryPath> entries, EntryPath folderPath,
        FileSystemCheckOptions options)
    {
        foreach (var entry in entries)
        {
            // Entries whose path cannot be read back come out as null and are skipped without a
            // check.
            var entryPath = ReadEntryPathFromStream(entry, options);
            if (entryPath is null)
                continue;
            // Each readable entry is reported as a corrupted version whose message names the
            // folder and the expected data file.
            foreach (var check in CheckCorruptedVersion(entryPath, options, $"No {folderPath}/{FragmentDataFileName} file in this fragment folder"))
                yield return check;
        }
    }

    private IEnumerable<FileSystemCheck> CheckChildren(EntryPath path, DateTime cutoffTime, DateTime modifiedSince,
        ICache<string, bool> cache, FileSystemCheckOptions options)
    {
        var removedAny = false;
        // Sorting by name makes the order of yielded checks repeatable across runs.
        foreach (var entry in GetInnerFileSystem().GetChildren(path, EntryAccess.Read, null, null).OrderBy(e => e.Name).Read())
        {
            var removedCurrent = false;
            // Abort is tested once per first-level entry, so the grandchildren of the current
            // entry are not interrupted.
            if (options.Abort()) yield break;

            foreach (var child in GetInnerFileSystem().GetChildren(entry, EntryAccess.Read, null, null).Read())
            {
                var checks = CheckVersions(child, cutoffTime, modifiedSince, cache, options).Read();
                foreach (var check in checks)
                    yield return check;
                // A grandchild is removed only after all its checks are yielded; the flag, once
                // true, stays true for this entry.
                if (checks.Any())
                    removedCurrent = GetInnerFileSystem().TryRemove(child, EntryAccess.Write, false, null, null) | removedCurrent;
            }

            // A first-level entry is removed only if at least one of its children was removed.
            if (removedCurrent)
                removedAny = GetInnerFileSystem().TryRemove(entry, EntryAccess.Write, false, null, null) | removedAny;
        }

        if (removedAny)
            GetInnerFileSystem().TryRemove(path, EntryAccess.Write, false, null, null);
    }

    private static IEnumerable<EntryPath> GetBackingPaths(FragmentEntryVersionInformation versionInformation)
    {
        // Yields zero or one path, never a null one.
        if (versionInformation.BackingPath is not null)
            yield return versionInformation.BackingPath;
    }

    /// <summary>
    /// Gets the version backing sources, and the final backing path for an entry
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="path">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public IEnumerable<(EntryPath Source, EntryPath Destination)> GetVersionBackings(FragmentEntry entry, EntryPath path,
        TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        var parentEntry = GetOrCreateDirectoryEntry(path.GetParent(), true, transactionSource, identitySource);
        var name = path.Name;
        var (entryName, isFolder) = BuildBackingName(name);
        var versions = GetVersionsByDate(entry, transactionSource, identitySource);
        // Versions grouped by date are flattened; each destination name is built from the entry
        // name, version number and flags.
        foreach (var version in versions.Values.SelectMany(v => v))
        {
            yield return (version.BackingPath!,
                parentEntry.FullBackingDirectoryPath / GetVersionBackingFileName(entryName, ((EntryVersionEvent)version).Version, version.Flags));
        }

        if (entry.FullBackingDirectoryPath is not null)
        {
            yield return (entry.FullBackingDirectoryPath,
                parentEntry.FullBackingDirectoryPath / (entryName + ".folder"));
        }

        var (entryBackingName, entryIsFolder) = BuildBackingName(((EntryPath)entry).Name);
        if (entryIsFolder)
        {
            var ed = GetOrCreateDirectoryEntry(((EntryPath)entry).GetParent(), false, transactionSource, identitySource);
            // The info file is yielded with a null destination, so callers must handle a null on
            // either side of the pair.
            yield return (ed.FullBackingDirectoryPath / (entryBackingName + ".info"), null!);
        }

        if (isFolder)
        {
            // Here the source is null and only the destination under the parent entry is given.
            yield return (null!, (EntryPath)parentEntry / entryName);
        }
    }
}
