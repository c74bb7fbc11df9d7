/*
 * Serves directory listings, entry kinds and version lists from a persistent per-directory
 * catalog, so most reads avoid querying the wrapped inner file system. A read resolves the wrapper
 * entry, then looks up the entry by name in its parent's cached listing. On a miss, that listing
 * is loaded from the inner file system under a per-path lock, optionally several levels deep in
 * one batch query. Create, Delete and Purge act on the inner file system first and then patch the
 * parent's listing, either at once or through the current transaction. Failures usually drop the
 * parent's cached listing so the next read reloads it. The catalog files live in a local cache
 * directory per target, and they are cleared when a GUID kept as an immutable value and a GUID
 * kept in a text file beside the catalog disagree.
 */
using GalrozaOne.Cache;
using GalrozaOne.Collections;
using GalrozaOne.Drawing;
using GalrozaOne.IO.FS9.Catalog;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Wrapper;
using GalrozaOne.Log;
using GalrozaOne.Log.Parameters;
using GalrozaOne.Reflection;
using GalrozaOne.Text;
using GalrozaOne.Threading.Lock;
using GalrozaOne.Time;
using GalrozaOne.Transactions;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using GalrozaOne.Threading;

namespace GalrozaOne.IO.FS9.Cache
{
    /// <summary>
    /// A caching layer for snapshot and directory content
    /// </summary>
    /// <seealso cref="WrapperFileSystem9{TWrapperEntry}" />
    public class DirectoryContentCacheFileSystem9 : WrapperFileSystem9<DirectoryContentCacheFileSystem9Entry>, IVersionFileSystem9, ICacheFileSystem9, IPurgeFileSystem9
    {
        /// <summary>
        /// Called when a version fails to be found in any cache (after having refreshed it)
        /// </summary>
        private readonly OnDirectoryContentCacheNew cacheNewCallback;

        // lightweight cache, holds directories
        protected readonly IEntryCatalog<DirectoryContentCacheFileSystem9CatalogEntry> EntryCatalog;

        /// <summary>
        /// Number of directory levels loaded by one inner query when a listing is missing. Values
        /// above 1 only take effect when the inner file system exposes the batch service; otherwise
        /// one level is loaded.
        /// </summary>
        private readonly int preloadDepth;

        // File name prefix for cache file names
        private readonly string catalogID;
        // The destination/target for the file system
        private readonly string targetID;

        // locks paths, needed for children refresh
        private readonly LocalLock<EntryPath> lockArea = new();

        /// <summary>
        /// Colour prefix inserted into this layer's debug log lines so they can be told apart; it
        /// has no effect on caching.
        /// </summary>
        private readonly ColorMetaParameter metaParameter = new(foregroundColor: RgbColor.FromRgb(255, 112, 0), backgroundColor: RgbColor.FromRgb(112, 49, 0));

        // cached implemented components
        private readonly ImmutableArray<Type> implementedTypes;

        /// <summary>
        /// The base class receives the inner file system, and every later call without a usable
        /// cache is forwarded to it.
        /// </summary>
        public DirectoryContentCacheFileSystem9(DirectoryContentCacheFileSystemParameters parameters) : base(parameters.InnerFileSystem)
        {
            cacheNewCallback = parameters.OnNewCache;
            // A null catalog ID falls back to "Storage". The ID becomes the file name prefix of
            // the catalog and of the remote catalog ID text file.
            catalogID = parameters.CatalogID ?? "Storage";
            targetID = parameters.TargetID;

            preloadDepth = parameters.PreloadDepth;
            // An injected catalog is used as is. Otherwise a persistent one is built, and building
            // it may clear the on-disk cache; the ID file system is the remote one when given,
            // else the inner one.
            this.EntryCatalog = parameters.EntryCatalog ?? CreateEntryCatalog(catalogID, parameters.TargetID, parameters.RemoteIDFileSystem ?? parameters.InnerFileSystem);
            // Version and cache services are always advertised by this layer.
            var types = new List<Type> { typeof(IVersionFileSystem9), typeof(ICacheFileSystem9) };
            // The purge service is advertised only when the inner file system exposes it, because
            // GetPurgedVersions forwards purges to that service.
            if (parameters.InnerFileSystem.AsService<IPurgeFileSystem9>() != null)
                types.Add(typeof(IPurgeFileSystem9));
            // Wraps the freshly built array without copying it; nothing else holds a reference to
            // the array.
            this.implementedTypes = ImmutableCollectionsMarshal.AsImmutableArray(types.ToArray());
        }

        /// <summary>
        /// Returns the cached listing of entryPath, or loads it when it is missing or a refresh is
        /// forced. Lookup and load run inside the path's lock zone, so a second caller for the same
        /// directory finds the listing the first caller stored. Never returns null: the load path
        /// either returns a dictionary or throws not-found.
        /// </summary>
        private IReadOnlyDictionary<string, DirectoryContentCacheFileSystem9CatalogEntry> TryGetCacheChildren(EntryPath entryPath, EntryCatalogStrategy cacheStrategy, TransactionSource transactionSource, IdentitySource identitySource, bool forceRefresh)
        {
            using (lockArea.Zone(entryPath))
                return TryGetCacheChildren(entryPath, cacheStrategy, forceRefresh) ?? LoadCacheChildren(entryPath, cacheStrategy, forceRefresh, transactionSource, identitySource);
        }

        /// <summary>
        /// A forced refresh returns null without touching the catalog, which pushes the caller into
        /// a load that overwrites the listing.
        /// </summary>
        private IReadOnlyDictionary<string, DirectoryContentCacheFileSystem9CatalogEntry> TryGetCacheChildren(EntryPath entryPath, EntryCatalogStrategy cacheStrategy, bool forceRefresh)
        {
            if (forceRefresh)
            {
                Log9.WriteDebug($"{metaParameter}Refreshing cache from DCCacheFS9.GetCacheChildren, force refresh");
                return null;
            }

            return TryGetCacheChildren(entryPath, cacheStrategy);
        }

        /// <summary>
        /// Lock-free catalog read; callers treat null as a cache miss. The projection rebuilds each
        /// child's Path as directory plus stored name, so under /a/b a child named c comes back
        /// with Path /a/b/c.
        /// </summary>
        private IReadOnlyDictionary<string, DirectoryContentCacheFileSystem9CatalogEntry> TryGetCacheChildren(EntryPath entryPath, EntryCatalogStrategy cacheStrategy)
            => EntryCatalog.GetChildren(entryPath, cacheStrategy, static (p, e) => e with { Path = p / e.Name });

        /// <summary>
        /// Returns a listing or throws; it never returns null.
        /// </summary>
        private ImmutableDictionary<string, DirectoryContentCacheFileSystem9CatalogEntry> LoadCacheChildren(EntryPath entryPath, EntryCatalogStrategy cacheStrategy, bool forceRefresh, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // A forced refresh skips preloading because only this one directory has to be
            // revalidated.
            if (forceRefresh)
            {
                // If a refresh is forced, we just check it's valid by getting only one directory
                return LoadCacheChildren(entryPath, preloadDepth: 1, cacheStrategy, transactionSource, identitySource);
            }

            // try to get per preload depth (if it has one), or only one
            return LoadCacheChildren(entryPath, preloadDepth, cacheStrategy, transactionSource, identitySource) ?? LoadCacheChildren(entryPath, preloadDepth: 1, cacheStrategy, transactionSource, identitySource);
        }

        // does either load, if preloadDepth==1, or load during one inner FS query
        private ImmutableDictionary<string, DirectoryContentCacheFileSystem9CatalogEntry>? LoadCacheChildren(EntryPath entryPath, int preloadDepth, EntryCatalogStrategy cacheStrategy, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Declared outside the try so the stopwatch exists before the inner query starts.
            Stopwatch? watch = default;
            try
            {
                watch = Stopwatch.StartNew();

                int directoryCount = 0;
                // Yields one group per directory, keyed by directory path and holding its child
                // paths. With depth 1 there is exactly one group, for entryPath itself.
                var innerDirectories = GetInnerChildren(entryPath, preloadDepth, transactionSource, identitySource);
                // Catalog writes for every loaded directory are grouped in one aggregate; an
                // exception before Commit leaves it uncommitted.
                using (var aggregate = Aggregate.NewOrExisting())
                {
                    // Get all children simultaneously
                    foreach (var innerDirectory in innerDirectories)
                    {
                        // Load all version info in one time - much better
                        var children = innerDirectory.Select(p => LoadChildEntry(p, transactionSource, identitySource)).WhereNonNull().Read();
                        // And sort cache updates
                        EntryCatalog.Set(innerDirectory.Key, children, cacheStrategy);
                        // Counted only for the performance log line below.
                        directoryCount++;
                    }

                    // Reached only after every directory group has been written.
                    aggregate.Commit();
                }

                // Logs the elapsed time together with the depth and the number of directories
                // stored.
                Log9Utility.WriteDebugPerformance(watch, $"{metaParameter}Loaded content for {entryPath} (+{preloadDepth} depth), {directoryCount} total directories");
                // The result is re-read from the catalog rather than built from the loaded
                // children, so it has the same shape and path projection as any later cache hit.
                // Copying it into an immutable dictionary detaches it from the catalog.
                var loadedChildren = TryGetCacheChildren(entryPath, cacheStrategy)
                    ?.ToSafeImmutableDictionary(v => v.Key, x => x.Value);
                // At depth 1 an empty catalog means the directory does not exist. At greater
                // depth, null is returned so LoadCacheChildren retries at depth 1.
                if (loadedChildren == null && preloadDepth == 1)
                    throw new FileSystem9EntryNotFoundException($"No content found for {entryPath}", entryPath);

                return loadedChildren;
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // Logs which path triggered the refresh before the catalog entry is dropped.
                Log9.WriteDebug($"{metaParameter}Refreshing cache from DCCacheFS9.LoadCacheChildren because {entryPath} was not found");
                // Drops whatever the catalog holds for entryPath before rethrowing, so no stale
                // listing survives a not-found.
                EntryCatalog.Refresh(entryPath);
                throw;
            }
        }

        /// <summary>
        /// Builds a catalog entry holding the inner system's full version list. It returns null
        /// when the inner system reports no versions, and those children are filtered out.
        /// </summary>
        private DirectoryContentCacheFileSystem9CatalogEntry LoadChildEntry(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // One inner query per child; read access is used regardless of the caller's access
            // flags.
            var versions = InnerFileSystem.GetVersions(entryPath, EntryAccess.Read, transactionSource, identitySource);
            if (!versions.HasValue)
                return null;

            // Directory-ness comes from the version list itself, so later IsDirectory checks need
            // no further inner query.
            var isDirectory = EntryVersionInformationExtensions.IsDirectory(versions.Value);
            // The latest-version slot, which Create and Delete fill, stays null here, as does the
            // last argument.
            return new DirectoryContentCacheFileSystem9CatalogEntry(entryPath, versions.Value, null, isDirectory, null);
        }

        /// <summary>
        /// Gets the children in the inner FS.
        /// This allows (used to) override this function, to list the merged folders
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="recursionDepth">The recursion depth.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        protected virtual IEnumerable<IGrouping<EntryPath, EntryPath>> GetInnerChildren(EntryPath entryPath, int recursionDepth, TransactionSource transactionSource, IdentitySource identitySource)
            => TryLoadInnerChildren(entryPath, recursionDepth, transactionSource, identitySource) ?? TryLoadInnerChildren(entryPath, transactionSource, identitySource);

        /// <summary>
        /// Depth 2 or more asks the batch service for the directory and its descendants in one
        /// call. Depth 1 or less, a missing service, or a null answer yields null, and
        /// GetInnerChildren then falls back to a single listing.
        /// </summary>
        private IEnumerable<IGrouping<EntryPath, EntryPath>> TryLoadInnerChildren(EntryPath entryPath, int recursionDepth, TransactionSource transactionSource, IdentitySource identitySource) => recursionDepth switch
        {
            > 1 => InnerFileSystem.AsService<IBatchFileSystem9>()?.TryLoadDirectoriesChildren(new SingleItemList<EntryPath>(entryPath), recursionDepth, transactionSource, identitySource),
            _ => null
        };

        /// <summary>
        /// Lists one directory through the inner file system and wraps it as a single group keyed
        /// by entryPath.
        /// </summary>
        private IEnumerable<IGrouping<EntryPath, EntryPath>> TryLoadInnerChildren(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
        {
            try
            {
                // The inner GetChildren result is wrapped as is; any not-found raised while
                // listing is caught below.
                return new SingleItemList<IGrouping<EntryPath, EntryPath>>(new EnumerableGrouping<EntryPath, EntryPath>(entryPath, InnerFileSystem.GetChildren(entryPath, EntryAccess.Read, transactionSource, identitySource)));
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // On not-found, the parent's cached listing probably still shows this entry, so
                // that listing is dropped before the original exception is rethrown.
                try
                {
                    // GetParent may return null; the null-conditional Length comparison below then
                    // evaluates false.
                    var parent = entryPath.GetParent();
                    // Parents shorter than 2 are left alone; RefreshCache uses the same threshold.
                    if (parent?.Length >= 2)
                        EntryCatalog.Refresh(parent);
                }
                catch (FileSystem9EntryNotFoundException)
                {
                    // Not found or Lightweight cache miss whatever
                }

                // Rethrows the original exception even when the parent refresh itself failed with
                // not-found.
                throw;
            }
        }

        // Set cache for each child
        private void SetCacheChildren(DirectoryContentCacheFileSystem9Entry directoryPath, DirectoryContentCacheFileSystem9CatalogEntry content, EntryCatalogStrategy cacheStrategy, TransactionSource transactionSource)
            => SetCacheChildren(new SingleItemList<(DirectoryContentCacheFileSystem9Entry, DirectoryContentCacheFileSystem9CatalogEntry)>((directoryPath, content)), cacheStrategy, transactionSource);

        /// <summary>
        /// Groups changed entries by parent directory and, for each directory, first validates the
        /// ancestor listings and then merges the new entries into the cached listing. A directory
        /// whose listing is not cached gets nothing merged, since its next load fetches fresh data
        /// from the inner system.
        /// </summary>
        private void SetCacheChildren(IEnumerable<(DirectoryContentCacheFileSystem9Entry DirectoryPath, DirectoryContentCacheFileSystem9CatalogEntry Content)> fileInfos, EntryCatalogStrategy cacheStrategy, TransactionSource transactionSource)
        {
            // Grouping runs eagerly, so a deferred DoCache works on this snapshot even if
            // fileInfos is a lazy or changing sequence.
            var byDirectory = fileInfos
                .GroupBy(g => g.DirectoryPath.InnerEntryPath.GetParent())
                .ToImmutableDictionary(
                    o => o.Key,
                    o => o.Select(e => e.Content).ToImmutableArray()
                );
            // Takes one path lock per directory, the same lock used by loads, so a merge cannot
            // interleave with a reload of that directory.
            void DoCache()
            {
                // Each directory group is handled on its own, with its own stopwatch and lock
                // zone.
                foreach (var kv in byDirectory)
                {
                    // The key is the parent directory of the changed entries, and the value holds
                    // their new catalog entries.
                    var path = kv.Key;
                    var files = kv.Value;
                    // Timing is split into laps: entering the lock, the ancestor check, and the
                    // whole update.
                    var watch = Stopwatch.StartNew();
                    // The zone is held across the ancestor check and the update so no load of this
                    // directory runs between them.
                    using (lockArea.Zone(path))
                    {
                        // Measures how long the lock wait took.
                        Log9Utility.WriteDebugPerformance(watch.NewLap(), $"Entered lock zone in {path}");
                        // now lock for cache
                        DoCheckAncestorDirectoriesCacheForAddition(path, cacheStrategy);
                        // Measures the ancestor walk, which may refresh several listings.
                        Log9Utility.WriteDebugPerformance(watch.NewLap(), $"DoCheckAncestorDirectoriesCacheForAddition {path}");
                        // only check
                        if (TryGetCacheChildren(path, cacheStrategy) != null)
                            EntryCatalog.Update(path, files, cacheStrategy);
                    }
                    // Elapsed time covers the whole update of this directory, lock wait included.
                    Log9Utility.WriteDebugPerformance(watch, $"Updated cache entries in directory {path} ({files.Length} children)");
                }
            }

            // Without a transaction the cache is patched immediately. Otherwise the patch is
            // registered with the transaction as an AggregateAction instead of running now.
            if (transactionSource.IsNone())
                DoCache();
            else
                transactionSource.NonNull().Register(new AggregateAction(DoCache));
        }

        /// <summary>
        /// Resolves the wrapper to its inner path before the cached lookup.
        /// </summary>
        private DirectoryContentCacheFileSystem9CatalogEntry TryGetCachedContent(DirectoryContentCacheFileSystem9Entry wrapperEntry, EntryCatalogStrategy cacheStrategy, TransactionSource transactionSource, IdentitySource identitySource, bool forceRefresh) =>
            TryGetCachedContent(wrapperEntry.InnerEntryPath, cacheStrategy, transactionSource, identitySource, forceRefresh);

        /// <summary>
        /// Finds an entry in its parent's listing, loading that listing if needed. A missing entry
        /// or a not-found while loading the parent both yield null.
        /// </summary>
        private DirectoryContentCacheFileSystem9CatalogEntry TryGetCachedContent(EntryPath entryPath, EntryCatalogStrategy cacheStrategy, TransactionSource transactionSource, IdentitySource identitySource, bool forceRefresh)
        {
            try
            {
                // Lookup is by the entry's final name segment within the parent's listing.
                return TryGetCacheChildren(entryPath.GetParent(), cacheStrategy, transactionSource, identitySource, forceRefresh).GetValueOrDefault(entryPath.Name);
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // A missing parent directory is reported as a missing entry rather than as an
                // exception.
                return null;
            }
        }

        /// <summary>
        /// Needed when we add child in a non cached directory, that is also non cached in all parents
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="cacheStrategy">The cache strategy.</param>
        private void DoCheckAncestorDirectoriesCacheForAddition(EntryPath entryPath, EntryCatalogStrategy cacheStrategy)
        {
            // Walks from entryPath up to the root. At each level the walk stops as soon as the
            // parent's cached listing shows this directory with a latest version. A cached parent
            // listing that lacks it, or holds it without a latest version, is refreshed, and the
            // walk continues one level up. For example, adding files under /a/b when /a's cached
            // listing has no b refreshes /a and then checks /a in the root listing.
            var parentDirectory = entryPath.GetParent();
            // The root has no parent, which ends the recursion.
            if (parentDirectory is null)
                return;

            // Only the lock-free catalog read is used; nothing is loaded from the inner system
            // here.
            var catalog = TryGetCacheChildren(parentDirectory, cacheStrategy);
            // This level already shows the directory with a latest version, so every higher level
            // is left as is.
            if (catalog is not null && catalog.TryGetValue(entryPath.Name, out var info)
                && info.LatestVersion is not null)
                return;

            // An uncached parent needs no refresh because its next load is fresh; the walk still
            // climbs.
            if (catalog is not null)
            {
                // Logs the refresh before it happens.
                Log9.WriteDebug($"{metaParameter}Refreshing cache from DCCacheFS9.DoCheckAncestorDirectoriesCacheForAddition because of child addition");
                // The cached parent listing is stale for this child, so it is dropped.
                EntryCatalog.Refresh(parentDirectory);
            }

            // Recurses even after a refresh, because the grandparent may equally lack the parent.
            DoCheckAncestorDirectoriesCacheForAddition(parentDirectory, cacheStrategy);
        }

        /// <summary>
        /// Refreshes the cache (removes all cache entries) for specified directory path
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        public override void RefreshCache(AnyPath directoryPath)
        {
            // Resolves the outer path to an inner path; an unresolvable path yields null.
            var innerDirectoryPath = TryGetWrapperEntry(directoryPath, EntryAccess.Read, null, null)?.Entry;
            // The lock zone is taken before the checks below, so a refresh and a load of the same
            // directory do not overlap.
            using var lockZone = lockArea.Zone(innerDirectoryPath);
            // Paths shorter than 2 are never refreshed through this method.
            if (innerDirectoryPath == null || innerDirectoryPath.Length < 2)
                return;

            // Logs the path in platform or URI form.
            Log9.WriteDebug($"Invalidating cache for {innerDirectoryPath.ToPlatformOrUri()}");
            // Drops the catalog's data for this directory; the next read reloads it from the inner
            // system.
            this.EntryCatalog.Refresh(innerDirectoryPath);
        }

        /// <summary>
        /// Clears cache folder for all catalogs, or for specified cache ID.
        /// </summary>
        /// <param name="id">The cache id.</param>
        /// <param name="targetID">The target identifier.</param>
        public static void Clear(string? id, string? targetID)
        {
            // do not clear if cache is not named
            if (id == null)
                return;

            // Logs the cache ID being cleared.
            Log9.WriteDebug($"Clearing cache ID {id}");
            // Cache files always live on the local file system, whatever the inner file system is.
            var localFileSystem = UnifiedFileSystem9.Local;
            // A null target removes the shared Catalog folder recursively, which also removes
            // every target's subfolder below it.
            if (targetID is null)
            {
                // remove whole cache directory
                localFileSystem.TryRemove(CreateCacheDirectory(localFileSystem, ""), EntryAccess.Write, true);
                // Nothing further to do after the recursive removal.
                return;
            }

            // Resolves the target's own subfolder below the shared Catalog folder.
            var cachePath = CreateCacheDirectory(localFileSystem, targetID);
            // Nothing to clear if the target folder was never created.
            if (!localFileSystem.Exists(cachePath))
                return;

            // remove individual files
            localFileSystem.GetChildren(cachePath).ForEach(p => localFileSystem.TryRemove(p, EntryAccess.Write, false));
            // and the directory too, if empty
            localFileSystem.TryRemove(cachePath, EntryAccess.Write, false);
        }

        /// <summary>
        /// Removes the value held by remote file system, if any.
        /// </summary>
        /// <param name="targetFileSystem9">The target file system9.</param>
        public static void ClearRemote(IFileSystem9 targetFileSystem9)
        {
            // Removes the immutable value named agent-catalog-id from the given file system. The
            // next ID check then finds no stored ID and treats the catalog as cleared or changed.
            var path = CreateCachePath();
            // Removal is delegated to the target file system's immutable value store.
            targetFileSystem9.RemoveImmutableValue(path);
        }

        /// <summary>
        /// Compares the GUID stored as an immutable value on localFileSystem9 with the GUID stored
        /// in a text file in cacheDirectory on remoteFileSystem9. It returns false when they are
        /// equal; two nulls also compare equal. Otherwise it reports a reason to the callback, runs
        /// clearCache, writes a new GUID to both places and returns true. Reasons: New when either
        /// read throws not-found, Cleared when the immutable value is missing but the file read
        /// succeeded, and Changed otherwise, for example stored value x against file value y.
        /// </summary>
        private bool CheckOrCreateImmutable(string catalogID, IFileSystem9 remoteFileSystem9, EntryPath cacheDirectory, IFileSystem9 localFileSystem9, Action clearCache)
        {
            // Both sides key the comparison on the immutable value named agent-catalog-id.
            var immutableCacheID = CreateCachePath();
            // The text file is named after the catalog ID with the .RemoteCatalogID.txt suffix.
            var remoteCatalogID = EntryPath.GetNice(catalogID + ".RemoteCatalogID.txt", true);
            var remoteCache = cacheDirectory / remoteCatalogID;
            // Changed is the default reason; the branches below narrow it to Cleared or New.
            var reason = DirectoryContentNewCacheReason.Changed;
            try
            {
                // Errors other than not-found are swallowed by TryGetImmutable and surface here as
                // a null local ID.
                var localID = TryGetImmutable(localFileSystem9, immutableCacheID);
                // Trimming tolerates trailing whitespace or newlines in the stored file.
                var remoteID = remoteFileSystem9.ReadText(remoteCache, null, null, null, Encodings.UTF8NoBom)?.Trim();
                // everything ok, nothing to do; else, we create immutable and store it
                if (localID == remoteID)
                    return false;

                // A missing stored ID with a readable file means the stored ID was removed, for
                // example by ClearRemote.
                if (localID == null)
                    reason = DirectoryContentNewCacheReason.Cleared;
            }
            catch (FileSystem9EntryNotFoundException ex)
            {
                // Logged to the persistent log at debug level.
                Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Debug, $"Local catalog not found ({ex})");
                // A missing file or value means no catalog existed before.
                reason = DirectoryContentNewCacheReason.New;
            }
            // The callback is optional; without it only the clear and the rewrite happen.
            if (cacheNewCallback != null)
                cacheNewCallback(reason);

            // Old cache files are deleted before the new ID is written, so a failure after this
            // point leaves an empty cache rather than a stale one.
            clearCache();
            // Format N gives 32 hexadecimal digits with no hyphens.
            var value = Guid.NewGuid().ToString("N");
            // Stores the new GUID as the immutable value first.
            localFileSystem9.SetImmutableValue(immutableCacheID, value, true);
            // and store it remotely
            remoteFileSystem9.Write(remoteCache, value, EntryAccess.ReadWrite, null, null, null, Encodings.UTF8NoBom);
            // True tells the caller that the cache was cleared and a new ID was written.
            return true;
        }

        // A path where we store an immutable to ensure cache validity
        private static EntryPath CreateCachePath() => "agent-catalog-id".ToRelativePath();

        /// <summary>
        /// Reads an immutable value and turns any FileSystem9Exception into a notice-level log
        /// entry and a null result; other exception types propagate.
        /// </summary>
        private static string? TryGetImmutable(IFileSystem9 localFileSystem9, EntryPath immutablePath)
        {
            try
            {
                // A value that was never set comes back however the file system reports it; only
                // exceptions are mapped to null here.
                return localFileSystem9.GetImmutableValue(immutablePath);
            }
            catch (FileSystem9Exception ex)
            {
                // Logged to the persistent log at notice level, not as an error.
                Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Notice, $"Got error while trying to read immutable value: {ex}");
            }

            // Reached only after a caught exception.
            return null;
        }

        /// <summary>
        /// Runs while the persistent catalog loads a directory's listing. It finds the earliest
        /// Expiry among the loaded entries; these are entries Purge marked with a purge date. Once
        /// that time has passed, the parent of the loaded directory is refreshed and the loaded
        /// listing is marked invalid. For example, with expiries at 10:00 and 11:00, a load at
        /// 10:30 triggers the refresh.
        /// </summary>
        private void OnPersistentEntryCatalogLoading(object sender, PersistentEntryCatalogGetChildrenEventArgs<DirectoryContentCacheFileSystem9CatalogEntry> e)
        {
            // Both locals start null and are filled from the session or computed below.
            CacheExpiry cacheExpiry = null;
            EntryPath expiredPath = null;
            // The session carries state from one loading event to the next.
            var session = e.Session;
            // A CacheExpiry is stored in the session only after a refresh, so a later load in the
            // same session skips straight to the Refreshed check.
            if (session.TryGetValue("DirectoryContentCacheFileSystem9.CacheExpiry", out var value))
                cacheExpiry = value as CacheExpiry;

            // With no stored value, the earliest expiry is computed from the loaded entries.
            if (cacheExpiry is null)
            {
                // Entries without Expiry are ignored, and FirstOrDefault yields nulls when none
                // has one.
                var (minimumExpiry, path) = e.Entries.Values
                    .Where(o => o.Expiry.HasValue)
                    .OrderBy(o => o.Expiry)
                    .Select(o => (o.Expiry, o.Path))
                    .FirstOrDefault();
                // Kept only for the log message.
                expiredPath = path;
                // With no expiring entry the minimum becomes the maximum UTC date, which never
                // expires.
                cacheExpiry = new CacheExpiry { MinimumExpiry = minimumExpiry ?? DateTimeUtility.UtcMaxValue };
            }

            // Does nothing while the earliest expiry lies in the future, or when this session
            // already refreshed once; this bounds refreshes to one per session.
            if (!DateTimeUtility.IsExpired(cacheExpiry.MinimumExpiry) || cacheExpiry.Refreshed)
                return;

            // The log includes the expired path and a stack trace to show which call triggered the
            // refresh.
            Log9.WriteDebug($"{metaParameter}Refreshing cache from DCCacheFS9.OnPersistentEntryCatalogLoading because it has expired (on {cacheExpiry.MinimumExpiry})\nPath={expiredPath}\nStack={new StackTrace()}");
            // The parent of the loaded directory is refreshed, not the directory itself.
            EntryCatalog.Refresh(e.DirectoryPath.GetParent());
            // Marks the session so the next load does not refresh again.
            cacheExpiry = cacheExpiry with { Refreshed = true };
            // The stored record carries the flag for later loading events in this session.
            session["DirectoryContentCacheFileSystem9.CacheExpiry"] = cacheExpiry;
            // Tells the catalog not to use the listing it just loaded.
            e.Valid = false;
        }

        /// <summary>
        /// The list was fixed in the constructor, so a purge service missing from the inner file
        /// system is never advertised.
        /// </summary>
        protected override ImmutableArray<Type> ImplementedServices => implementedTypes;

        /// <summary>
        /// The catalog may be null if construction failed before it was assigned, hence the
        /// null-conditional.
        /// </summary>
        protected override void LightDispose(bool disposing)
        {
            // The catalog is disposed before the base releases the inner file system.
            EntryCatalog?.Dispose();
            base.LightDispose(disposing);
        }

        /// <summary>
        /// LightCache access maps to the single-use strategy and every other access to reuse; the
        /// strategy is passed through to each catalog call.
        /// </summary>
        private static EntryCatalogStrategy CreateCacheStrategy(EntryAccess access)
            => access.HasAny(EntryAccess.LightCache) ? EntryCatalogStrategy.SingleUse : EntryCatalogStrategy.Reuse;

        /// <summary>
        /// Checks the cache against the inner file system and clears it when it is invalid
        /// </summary>
        /// <param name="testDirectoryPath">The directory path to test.</param>
        public void CheckCache(EntryPath testDirectoryPath)
        {
            // A null path means the relative root.
            testDirectoryPath ??= EntryPath.Relative();
            // LightCache makes the check's catalog reads use the single-use strategy.
            if (IsCacheValid(testDirectoryPath, EntryAccess.Read | EntryAccess.LightCache))
                return;

            // The in-memory catalog is invalidated before its files are deleted.
            EntryCatalog.Invalidate();
            // Logged to the persistent log at warning level.
            Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Warning, $"Cache was invalid");
            // Deletes only this catalog's target folder; the shared Catalog folder and other
            // targets are kept.
            Clear(catalogID, targetID);
        }

        /// <summary>
        /// A missing directory or an uncached listing counts as valid, because there is nothing to
        /// contradict. A cached but empty listing for an existing directory counts as invalid.
        /// Otherwise every cached child must still answer a latest-version and a forks query
        /// without not-found.
        /// </summary>
        private bool IsCacheValid(EntryPath directoryPath, EntryAccess access)
        {
            // Existence is checked through this wrapper, which may itself consult the cache.
            if (!this.Exists(directoryPath))
                return true;

            // Only reads the catalog; nothing is loaded or refreshed.
            var childrenFromCache = TryGetCacheChildren(directoryPath, CreateCacheStrategy(access), false);
            if (childrenFromCache is null)
                return true;

            // A cached empty listing for a directory that exists is treated as corruption.
            if (childrenFromCache.Count == 0)
            {
                Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Warning, $"Cache is invalid: childrenFromCache.Count==0");
                return false;
            }

            // Each child is checked against the inner data through this wrapper's own query
            // methods.
            foreach (var child in childrenFromCache.Values)
            {
                try
                {
                    // GetLatestVersionEvent may return null, and then the forks query is skipped
                    // for that child.
                    var latestVersion = GetLatestVersionEvent(child.Path, access, null, null)?.SingleOrDefault();
                    if (latestVersion is not null)
                        GetForks(child.Path, latestVersion.Version, access, null, null);
                }
                catch (FileSystem9EntryNotFoundException ex)
                {
                    // The first missing child ends the scan.
                    Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Warning, $"Cache is invalid: {ex}");
                    return false;
                }
            }

            // Reached only when every child passed.
            return true;
        }

        /// <summary>
        /// Builds the persistent catalog in the local cache directory after running the ID check,
        /// which may clear old files first. A null target ID is rejected, while an empty one places
        /// the catalog directly in the shared Catalog folder.
        /// </summary>
        private IEntryCatalog<DirectoryContentCacheFileSystem9CatalogEntry> CreateEntryCatalog(string catalogID, string targetID, IFileSystem9 idFileSystem9)
        {
            if (targetID == null)
                throw new ArgumentNullException(nameof(targetID), "A target ID is required here (it may be an empty string)");

            // A fresh local file system instance that holds the cache files.
            var cacheFileSystem9 = UnifiedFileSystem9.CreateLocal(null, null, null, null);
            // The directory where this catalog's files live.
            var cacheDirectory = CreateCacheDirectory(cacheFileSystem9, targetID);
            // Runs before the catalog is constructed, so any clear happens before the catalog
            // opens its files.
            CheckOrCreateImmutable(catalogID, cacheFileSystem9, cacheDirectory, idFileSystem9, () => Clear(catalogID, targetID));
            // The catalog is configured with a capacity of 100 and a sliding 10-minute expiration.
            var lifetime = new CacheLifetime { Capacity = 100, Expiration = UnitsUtility.Minutes(10), SlidingExpiration = true };
            // OnCatalogCorrupted is handed in so corruption is reported with its own reason.
            var catalog = new PersistentEntryCatalog<DirectoryContentCacheFileSystem9CatalogEntry>(cacheDirectory, catalogID, lifetime, null, null, OnCatalogCorrupted);
            // Hooks the expiry check into every listing load.
            catalog.Loading += OnPersistentEntryCatalogLoading;
            return catalog;
        }

        /// <summary>
        /// Reports corruption through the optional new-cache callback; nothing else is done here.
        /// </summary>
        private void OnCatalogCorrupted()
        {
            cacheNewCallback?.Invoke(DirectoryContentNewCacheReason.Corrupted);
        }

        /// <summary>
        /// The path is the platform cache directory, then Catalog, then the target ID when it is
        /// non-empty. Clear with a null target therefore passes an empty string to reach the shared
        /// Catalog folder.
        /// </summary>
        private static EntryPath CreateCacheDirectory(IFileSystem9 fileSystem9, string targetID)
        {
            // Resolves the special cache directory through the local file system's service.
            var cacheDirectory = fileSystem9.AsService<ISpecialDirectoriesFileSystem9>().GetCacheDirectory(null) / EntryPath.GetNice("Catalog", false);
            // An empty target ID keeps the shared Catalog folder itself.
            if (targetID.Length > 0)
                cacheDirectory /= targetID;
            // The same path is used to create and to clear the cache.
            return cacheDirectory;
        }

        /// <summary>
        /// Unwraps the specified entry path (i.e. the previously wrapped one should become the same)
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        protected override EntryPath Unwrap(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource) =>
            LookupAlternateName(entryPath, forceRefresh: false, EntryAccess.Read, transactionSource, identitySource);

        /// <summary>
        /// Creates a wrapper entry from InnerFileSystem path and root-path
        /// </summary>
        /// <param name="innerEntryPath">The inner entry path.</param>
        /// <param name="outerEntryPath">The outer entry path.</param>
        /// <returns></returns>
        protected override DirectoryContentCacheFileSystem9Entry CreateWrapperEntry(EntryPath innerEntryPath, EntryPath outerEntryPath) => new(innerEntryPath, outerEntryPath, isDirectory: null);

        /// <summary>
        /// Unwraps the specified any version (i.e. the previously wrapped one should become the same)
        /// </summary>
        /// <param name="anyVersion">The any version.</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        protected override AnyVersion Unwrap(AnyVersion anyVersion, TransactionSource transactionSource, IdentitySource identitySource) =>
            LookupAlternateName(anyVersion, forceRefresh: false, EntryAccess.Read, transactionSource, identitySource);
        /// <summary>
        /// Returns an entry that is already a wrapper unchanged. Otherwise it resolves the path
        /// through its parent's listing, loading that listing if it is not cached, and throws
        /// not-found when the path cannot be made into an entry path.
        /// </summary>
        private DirectoryContentCacheFileSystem9Entry LookupWrapperEntry(AnyPath path, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Entries produced by this class already carry their inner path, so no lookup is
            // needed.
            if (path.EntryPath is DirectoryContentCacheFileSystem9Entry wrapperEntry)
                return wrapperEntry;

            // AsEntryPath may return null, which is reported as not-found below.
            var innerPath = path.AsEntryPath();
            // Passing true allows the parent listing to be loaded if it is not cached.
            var innerEntryPath = innerPath is not null ? LookupAlternateName(innerPath, true, access, transactionSource, identitySource) : null;
            if (innerEntryPath is null)
                throw Regular(new FileSystem9EntryNotFoundException($"Can not find entry: {path}", innerPath));
            // The last argument leaves directory-ness unknown, so IsDirectory consults the cache
            // later.
            return new DirectoryContentCacheFileSystem9Entry(innerEntryPath, innerPath, null);
        }

        /// <summary>
        /// Looks up alternate names of the given versions, skipping those that are not found
        /// </summary>
        /// <param name="children">The versions.</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        private IEnumerable<AnyVersion> LookupAlternateName(IEnumerable<AnyVersion> children, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Lazily maps each version to its inner path while keeping the version; entries that
            // raise not-found are skipped instead of failing the whole sequence.
            foreach (var anyVersion in children)
            {
                // Stays null when the lookup throws.
                AnyVersion innerVersion = null;
                try
                {
                    // Only the path is translated; the version timestamp passes through unchanged.
                    innerVersion = new AnyVersion(LookupWrapperEntry(anyVersion.Path, access, transactionSource, identitySource).InnerEntryPath, anyVersion.Version);
                }
                catch (FileSystem9EntryNotFoundException)
                {
                }

                // Skips entries whose lookup failed.
                if (innerVersion == null)
                    continue;

                // Deferred: each lookup runs only when the caller enumerates.
                yield return innerVersion;
            }
        }

        /// <summary>
        /// Looks up alternate name(s) until none is found
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="forceRefresh">when set, the parent content is loaded if not cached</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        private EntryPath LookupAlternateName(EntryPath entryPath, bool forceRefresh, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Paths of length 2 or less are returned unchanged. Otherwise the path stored in the
            // parent's listing for this name is returned, and the requested path is returned when
            // the listing is absent or has no such name.
            if (entryPath.Length <= 2)
                return entryPath;

            // The lookup always goes through the parent's listing.
            var parentPath = entryPath.GetParent();
            // The strategy follows the caller's access flags.
            var cacheStrategy = CreateCacheStrategy(access);
            // With forceRefresh, a missing parent listing is loaded, though a cached one is not
            // reloaded; without it, only the catalog is read.
            var parentDirectoryVersions = forceRefresh ? TryGetCacheChildren(parentPath, cacheStrategy, transactionSource, identitySource, false) : TryGetCacheChildren(parentPath, cacheStrategy);
            // An uncached parent means no alternative is known.
            if (parentDirectoryVersions is null)
                return entryPath;

            // The stored Path was rebuilt from the parent and the stored name by the catalog
            // projection.
            return !parentDirectoryVersions.TryGetValue(entryPath.Name, out var info) ? entryPath : info.Path;
        }

        /// <summary>
        /// Looks up alternate name(s) until none is found, or details are updated for lightweight cache
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="forceRefresh"></param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        private AnyVersion LookupAlternateName(AnyVersion path, bool forceRefresh, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Unwraps the outer path to its inner entry, then resolves the name through the
            // parent's listing; the version is kept.
            var innerEntryPath = GetWrapperEntry(path.Path, transactionSource, identitySource).Entry;
            // A null inner entry leaves the version untouched.
            return innerEntryPath is null ? path : new AnyVersion(LookupAlternateName(innerEntryPath, forceRefresh, access, transactionSource, identitySource), path.Version);
        }

        /// <summary>
        /// Wraps the specified path.
        /// </summary>
        /// <param name="innerEntryPath">The path.</param>
        /// <returns></returns>
        protected override EntryPath Wrap(EntryPath innerEntryPath) => innerEntryPath;

        /// <summary>
        /// Gets the children paths, i.e. either directories and files
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>children collection</returns>
        public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Only the wrapper entry is used here; the first element of the result is ignored.
            var (_, wrapperEntry) = GetWrapperEntry(path, transactionSource, identitySource);
            // Without a catalog, or for paths shorter than 2, listing is delegated to the base
            // class.
            if (!EntryCatalog.HasCache || wrapperEntry.Length < 2)
                return base.GetChildren(wrapperEntry, access, transactionSource, identitySource);

            // A file yields an empty listing. An entry missing from the cache throws not-found
            // after its parent is refreshed.
            if (!IsDirectory(wrapperEntry, access, transactionSource, identitySource))
                return Array.Empty<EntryPath>();

            // TryGetCacheChildren does look-up again, no need to re-look up
            var children = TryGetCacheChildren(wrapperEntry.InnerEntryPath, CreateCacheStrategy(access), transactionSource, identitySource, forceRefresh: false).Values;
            // optional no-scheduled-for-purge-deleted filter
            if (access.HasAny(EntryAccess.NoScheduledForPurgeDeletedEntries))
                children = children.Where(a => !(a.IsDeleted && a.Expiry.HasValue));
            // optional no-deleted filter
            if (access.HasAny(EntryAccess.NoDeletedEntries))
                children = children.Where(a => !a.IsDeleted);
            // map to entries
            return children.Select(a => new DirectoryContentCacheFileSystem9Entry(a.Path, Wrap(a.Path), a.IsDirectory));
        }

        /// <summary>
        /// Is specificed entry a directory?
        /// </summary>
        /// <param name="wrapperEntry">The entry.</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        private bool IsDirectory(DirectoryContentCacheFileSystem9Entry wrapperEntry, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // A known flag, set when the entry came from GetChildren, avoids a cache lookup.
            var isDirectory = wrapperEntry.IsDirectory;
            // An unknown flag falls back to the cache lookup.
            return isDirectory ?? IsDirectoryInCache(wrapperEntry, access, transactionSource, identitySource);
        }

        /// <summary>
        /// An entry absent from the cache has its parent's listing dropped and is reported not found,
        /// so the next call reloads it.
        /// </summary>
        private bool IsDirectoryInCache(DirectoryContentCacheFileSystem9Entry wrapperEntry, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // May load the parent listing, but never forces a refresh.
            var entry = TryGetCachedContent(wrapperEntry, CreateCacheStrategy(access), transactionSource, identitySource, false);
            // The cached entry records whether it is a directory.
            if (entry is not null)
                return entry.IsDirectory;

            // Logged before the refresh and the not-found.
            Log9.WriteDebug($"{metaParameter}Refreshing cache from DCCacheFS9.GetChildren");
            // Drops the parent's listing so the next call reloads it.
            RefreshCache(wrapperEntry.GetParent());
            // Reported even if the entry still exists in the inner file system.
            throw new FileSystem9EntryNotFoundException("Directory not found", wrapperEntry);
        }

        /// <summary>
        /// Creates a version
        /// </summary>
        /// <param name="entryVersionInformation">The entry version information path, innerEntryPath replaced by wrapperEntry.</param>
        /// <param name="wrapperEntry">The wrapper entry, null if looked up in lightweight cache only.</param>
        /// <returns></returns>
        protected override EntryVersionInformation TryCreateVersion(EntryVersionInformation entryVersionInformation, DirectoryContentCacheFileSystem9Entry wrapperEntry)
        {
            // A version missing from the cache is logged as an error, the parent's listing is
            // refreshed, and null is returned instead of an exception.
            try
            {
                // The base class builds the version from the wrapper entry.
                return base.TryCreateVersion(entryVersionInformation, wrapperEntry);
            }
            catch (FileSystem9EntryNotFoundException ex)
            {
                // Logs the inner path and the version in sortable date format.
                Log9.WriteError($"Version {wrapperEntry.InnerEntryPath}:{entryVersionInformation.Version:s} not found in cache: {ex}");
                // Drops the parent's listing so the next read reloads it.
                RefreshCache(wrapperEntry.GetParent());
            }

            // Reached only after a not-found.
            return null;
        }

        /// <summary>
        /// Gets the versions for given file path
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>versions array</returns>
        public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // The wrapper entry is what the cache lookup needs.
            var (_, innerEntryPath) = GetWrapperEntry(path, transactionSource, identitySource);
            // Delegates to the private overload, which decides between cache and inner system.
            return TryGetVersions(innerEntryPath, access, transactionSource, identitySource);
        }

        /// <summary>
        /// Gets the versions for file path
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>versions</returns>
        private ImmutableArray<EntryVersionInformation>? TryGetVersions(DirectoryContentCacheFileSystem9Entry path, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // An empty path or a missing catalog bypasses the cache entirely.
            if (path.Length == 0 || !EntryCatalog.HasCache)
                return InnerFileSystem.GetVersions(path.InnerEntryPath, access, transactionSource, identitySource);

            // False means the entry is cached but its version list is unknown, which forces a
            // reload of the parent listing. True with null means the entry is absent, and null is
            // returned.
            if (!TryGetVersions(path, access, transactionSource, identitySource, out var versions))
                return TryGetVersionsFromCache(path, access, transactionSource, identitySource);

            // Versions came straight from the cache.
            return versions;
        }

        /// <summary>
        /// Returns true with null when the entry is not in its parent's listing. It returns true
        /// with versions when the cache has them, through Versions or the entry's GetVersions
        /// fallback, and false when neither yields a list.
        /// </summary>
        private bool TryGetVersions(DirectoryContentCacheFileSystem9Entry path, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource, out ImmutableArray<EntryVersionInformation>? versions)
        {
            // Loads the parent listing if needed, without forcing a refresh.
            var info = TryGetCachedContent(path, CreateCacheStrategy(access), transactionSource, identitySource, forceRefresh: false);
            if (info is null)
            {
                // An absent entry is final for the caller, so no reload is attempted.
                versions = null;
                return true;
            }

            // Versions may be null, for example for entries built by Create or Delete without a
            // known history.
            versions = info.Versions;
            if (!versions.HasValue)
            {
                // The fallback derives a list from whatever else the entry holds.
                versions = info.GetVersions();
                if (versions.HasValue)
                    Log9.WriteDebug($"{metaParameter}DCCacheFS9.TryGetVersions {path}, had {versions.Value.Length} given by GetVersions() (Versions said null)");
            }

            // The result is false only when both sources yielded nothing.
            return versions.HasValue;
        }

        /// <summary>
        /// Calls to this method are compiled away unless the DEBUG symbol is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckVersions(EntryPath path, string info, EntryAccess access)
        {
            // A null path logs nothing.
            if (path is null)
                return;
            // Reads the cached listing without loading it and copies it for counting.
            var data = TryGetCacheChildren(path, CreateCacheStrategy(access), forceRefresh: false)?.ToImmutableDictionary();
            // An uncached directory is logged as nothing in cache.
            if (data is null)
            {
                Log9.WriteDebug($"{metaParameter}DCCacheFS9.CheckVersions {info} for {path}, nothing in cache");
                return;
            }
            // Counts children whose version list is unknown (null) apart from those that are known
            // to be empty.
            int countNull = 0, countEmpty = 0;
            // Only the Versions property is inspected, not the GetVersions fallback.
            foreach (var versions in data.Values.Select(q => q.Versions))
            {
                // Null means the history is unknown, not that the entry has no versions.
                if (versions == null)
                    countNull++;
                else if (versions.Value.Length == 0)
                    countEmpty++;
            }
            // One summary debug line per directory.
            Log9.WriteDebug($"{metaParameter}DCCacheFS9.CheckVersions {info} for {path}, {data.Count} entries, {countNull} as null, {countEmpty} as empty");
        }

        /// <summary>
        /// Forces the parent listing to be reloaded from the inner system at depth 1, then reads
        /// the entry's versions from the fresh listing. The result is null if the entry disappeared
        /// or still has no version list.
        /// </summary>
        private ImmutableArray<EntryVersionInformation>? TryGetVersionsFromCache(DirectoryContentCacheFileSystem9Entry path, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Only the Versions property is read here, not the GetVersions fallback.
            var result = TryGetCachedContent(path, CreateCacheStrategy(access), transactionSource, identitySource, forceRefresh: true)?.Versions;
            // The count is empty in the log line when the result is null.
            Log9.WriteDebug($"{metaParameter}Refreshing cache from DCCacheFS9.GetVersions for {path}, found {result?.Length} versions");
            // A null result reaches GetVersions unchanged.
            return result;
        }

        /// <summary>
        /// Gets the latest version.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        public override ImmutableArray<EntryVersionEvent>? GetLatestVersionEvent(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // The returned wrapper entry drives both the bypass check and the cache lookup.
            var (_, wrapperEntry) = GetWrapperEntry(path, transactionSource, identitySource);

            // if no cache, or contains no "/"
            if (wrapperEntry.Length == 0 || !EntryCatalog.HasCache)
                return InnerFileSystem.GetLatestVersionEvent(wrapperEntry.InnerEntryPath, access, transactionSource, identitySource);

            // Loads the parent listing if needed, without forcing a refresh.
            var entry = TryGetCachedContent(wrapperEntry, CreateCacheStrategy(access), transactionSource, identitySource, forceRefresh: false);
            // Not in the parent's listing, so there is no latest version.
            if (entry is null)
                return null;
            var latestVersion = entry.LatestVersion;
            // Entries loaded from the inner system start with no latest version, so only entries
            // written through Create or Delete return one here.
            if (latestVersion is null)
                return null;
            // Wrapped as a one-element array.
            return latestVersion.Value.ToImmutableArray();
        }

        /// <summary>
        /// Creates a stream attached to the specified path
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">Version time.</param>
        /// <param name="access">The access.</param>
        /// <param name="type">The type.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <param name="length">Length.</param>
        /// <param name="previousVersion">Previous version.</param>
        /// <returns></returns>
        public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource transactionSource = null, IdentitySource identitySource = null, ulong? length = null, EntryVersionInformation previousVersion = null)
        {
            // The wrapper entry is resolved before creating, so the cache patch targets the same
            // inner path.
            var (_, winnerEntry) = GetWrapperEntry(path, transactionSource, identitySource);
            // Read before the inner create, so the history excludes the version being written.
            var previousChildren = LookupPreviousChildren(winnerEntry, access, transactionSource, identitySource);
            // The write itself goes to the inner file system.
            var inner = InnerFileSystem.Create(winnerEntry.InnerEntryPath, version, access, type, attributes, transactionSource, identitySource, previousVersion: previousVersion);
            // The cache is patched only when the inner stream is disposed, once its final version
            // and length are known.
            inner.Disposed += (_, _) =>
            {
                // Null when the stream's length cannot be read.
                var newLength = GetLength(inner);
                // Uses the same value for both size fields.
                var newVersionInfo = new EntryVersionInformation(inner.Version, new EntrySize(newLength, newLength), attributes: attributes, type: type);
                // The patched entry keeps the inner path resolved before creation.
                var newPath = winnerEntry.InnerEntryPath;
                // Stays null when the previous history was unknown.
                IEnumerable<EntryVersionInformation> addedVersions = null;
                // When the previous history is known, the new version is placed first, followed by
                // the older versions. An unknown history stays null, and only the latest version
                // is recorded.
                if (previousChildren is not null)
                {
                    // The new version leads the list.
                    var versions = new List<EntryVersionInformation> { newVersionInfo };
                    versions.AddRange(previousChildren);
                    // The list is wrapped read-only before it is stored.
                    addedVersions = new ReadOnlyListWrapper<EntryVersionInformation>(versions);
                }
                // Directory-ness follows the requested type, and the patch goes through the
                // transaction when one is present.
                SetCacheChildren(winnerEntry, new DirectoryContentCacheFileSystem9CatalogEntry(newPath, addedVersions, newVersionInfo, type == EntryVersionType.Directory, null), CreateCacheStrategy(access), transactionSource);
            };
            // The caller receives a stream wrapping the inner one.
            return Wrap(inner);
        }

        // This is an optimization only, so we don't bother throwing exceptions, just default null
        private static long? GetLength(Stream stream)
        {
            try
            {
                // Reads the length of the stream the Disposed handler passes in.
                return stream.Length;
            }
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException is mapped to null.
                return null;
            }
        }

        /// <summary>
        /// Permanently deletes specified version of the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">The version.</param>
        /// <param name="access">The delete access mode</param>
        /// <param name="recurse">if set to <c>true</c>, deletes recursively .</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Both the wrapped stream, if any, and the wrapper entry are kept for the inner
            // delete.
            var (wrapperStream, wrapperEntry) = GetWrapperEntry(path, transactionSource, identitySource);
            try
            {
                // A missing version defaults to the current UTC time, which becomes the deletion
                // marker's version.
                version ??= Now.DateTimeUtc;
                // Computed once and reused for the lookup and the patch.
                var cacheStrategy = CreateCacheStrategy(access);
                // Prefers the path stored in the cache, so the inner delete targets the stored
                // name.
                var currentPath = TryGetCachedContent(wrapperEntry, cacheStrategy, transactionSource, identitySource, forceRefresh: false)?.Path ?? wrapperEntry.InnerEntryPath;
                // Read before the inner delete, so the history excludes the deletion marker.
                var previousChildren = LookupPreviousChildren(wrapperEntry, access, transactionSource, identitySource);
                // The inner stream is passed along with the path, when the caller supplied one.
                InnerFileSystem.Delete((wrapperStream?.InnerStream, currentPath), version, access, recurse, transactionSource, identitySource);
                // A deletion marker with the deletion time.
                var deletion = new EntryVersionInformation(version.Value, state: EntryState.Deleted);
                // Stays null when the previous history was unknown.
                IEnumerable<EntryVersionInformation> newChildren = null;
                // As in Create, the deletion marker is placed first, ahead of the known history.
                if (previousChildren is not null)
                {
                    // The deletion marker leads the list.
                    var versions = new List<EntryVersionInformation> { deletion };
                    versions.AddRange(previousChildren);
                    // Wrapped read-only before it is stored.
                    newChildren = new ReadOnlyListWrapper<EntryVersionInformation>(versions);
                }
                // The entry is recorded as not a directory, whatever it was before.
                SetCacheChildren(wrapperEntry, new(wrapperEntry.InnerEntryPath, newChildren, deletion, false, null), cacheStrategy, transactionSource);
            }
            catch
            {
                // Any failure, including one in the cache patch, is logged before the refresh.
                Log9.WriteDebug($"{metaParameter}Refreshing cache from DCCacheFS9.Delete");
                // Drops the parent's listing before rethrowing, so the next read reloads it.
                RefreshCache(wrapperEntry.GetParent());
                // Rethrows the original exception.
                throw;
            }
        }

        // ugly, memory-intensive
        private IEnumerable<EntryVersionInformation> LookupPreviousChildren(DirectoryContentCacheFileSystem9Entry entry, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource) =>
            TryGetCachedContent(entry, CreateCacheStrategy(access), transactionSource, identitySource, forceRefresh: false)?.Versions;

        /// <summary>
        /// Permanently deletes older versions than informed date
        /// </summary>
        /// <param name="versions">The version list to purge.</param>
        /// <param name="purgeDate">The purge date.</param>
        /// <param name="access">The purge access mode</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>Purged files</returns>
        public override IEnumerable<AnyVersion>? Purge(IEnumerable<AnyVersion> versions, DateTime? purgeDate, EntryAccess access = EntryAccess.ReadWrite, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Purges first; the cache is only annotated afterwards.
            var purgedVersions = GetPurgedVersions(versions, purgeDate, access, transactionSource, identitySource);

            // Collects the cached entries to annotate with the purge date.
            var changes = new List<(DirectoryContentCacheFileSystem9Entry, DirectoryContentCacheFileSystem9CatalogEntry)>();
            // Computed once for every lookup and for the patch below.
            var cacheStrategy = CreateCacheStrategy(access);
            // Lookup versions
            foreach (var version in purgedVersions.NullAsEmpty())
            {
                // Each purged version is resolved to its wrapper entry.
                var (_, wrapperEntry) = GetWrapperEntry(version.Path, transactionSource, identitySource);
                // Cached state as it was before the purge.
                var previousState = TryGetCachedContent(wrapperEntry, cacheStrategy, transactionSource, identitySource, forceRefresh: false);
                // Only the cached latest version is compared; purging an older version does not
                // mark the entry.
                var purgedOrDeletedDate = previousState?.LatestVersion?.SingleOrDefault()?.Version;
                // Date of the purged version, compared with the cached latest date.
                var entryVersionDate = version.Version;
                // Marks the entry only when the purged version is the one the cache shows as
                // latest. For example, a cached deletion at 09:00 matches a purged version at
                // 09:00.
                if (entryVersionDate == purgedOrDeletedDate)
                    changes.Add((wrapperEntry, previousState));
            }

            // Sets Expiry to the purge date, which hides the entries under
            // NoScheduledForPurgeDeletedEntries and later triggers a refresh in the loading
            // handler.
            SetCacheChildren(changes.Select(c => (c.Item1, c.Item2 with { Expiry = purgeDate })), cacheStrategy, transactionSource);

            // The caller receives what the inner or base purge reported.
            return purgedVersions;
        }

        // so we don't loop on wrapper entries
        private AnyVersion[] GetPurgedVersions(IEnumerable<AnyVersion> versions, DateTime? target, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Materialized once because the sequence may be enumerated twice, once on the normal
            // path and again on retry.
            versions = versions.Read();
            try
            {
                // Resolved to inner paths; entries that cannot be found are skipped.
                var innerVersions = LookupAlternateName(versions, access, transactionSource, identitySource).Read();
                // Null when the inner file system has no purge service.
                var unwrapped = InnerFileSystem.AsService<IPurgeFileSystem9>()?.Purge(innerVersions, target, access, transactionSource, identitySource).Read();
                // Results are mapped back to wrapper entries.
                return unwrapped?.Select(ToWrapperEntry).ToArray();
            }
            catch (Exception ex) when (ex is AggregateException or FileSystem9Exception)
            {
                // didn't work, probably because some things have changed, let's refresh cache and retry
                Log9.WriteDebug($"{metaParameter}Refreshing cache from DCCacheFS9.GetPurgedVersions");
                // On failure, refreshes each distinct parent directory once, grouping the
                // requested entries by parent.
                foreach (var wrapperEntryGroup in versions.Select(v => GetWrapperEntry(v.Path, transactionSource, identitySource).Entry).GroupBy(e => e.GetParent()))
                    RefreshCache(wrapperEntryGroup.Key);

                // only those who do exist
                var existing = new List<AnyVersion>();
                // Keeps only entries that still exist after the refresh.
                existing.AddRange(versions.Where(a => this.Exists(a.Path)));
                // The retry works on a read-only copy of the filtered list.
                versions = new ReadOnlyListWrapper<AnyVersion>(existing);
                // The retry goes through the base class rather than the inner purge service.
                var partialPurge = base.Purge(versions, target, access, transactionSource, identitySource);
                // A null result from the base stays null.
                return partialPurge?.ToArray();
            }
        }

        /// <summary>
        /// Processes the pending purges (basically executes the whole purge, after a first one has been started)
        /// </summary>
        /// <param name="purgeDate">The purge date. Required, but a default is provided for compliance to purgable interface</param>
        /// <param name="abort">Interruption callback</param>
        /// <param name="access">Access mode</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>A count of processed pending purges</returns>
        public override int ProcessPendingPurges(DateTime? purgeDate = null, AbortDelegate abort = null, EntryAccess access = EntryAccess.ReadWrite, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // The base class runs the pending purges.
            var purgedCount = base.ProcessPendingPurges(purgeDate, abort, access, transactionSource, identitySource);
            // Pending purges may have removed entries anywhere, so the whole catalog is
            // invalidated instead of patched.
            EntryCatalog.Invalidate();
            // The count comes from the base class.
            return purgedCount;
        }

        /// <summary>
        /// Stored in the catalog's loading session. The short contract and member names define the
        /// serialized form, so properties can be renamed without changing it while the names are
        /// kept.
        /// </summary>
        [DataContract(Name = "C")]
        public sealed record CacheExpiry
        {
            /// <summary>
            /// Earliest expiry among the loaded entries.
            /// </summary>
            [DataMember(Name = "X")]
            public DateTime MinimumExpiry { get; init; }

            /// <summary>
            /// Set once a refresh has happened in the session, so the refresh runs only once.
            /// </summary>
            [DataMember(Name = "R")]
            public bool Refreshed { get; init; }
        }
    }
}
