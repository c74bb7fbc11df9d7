/*
 * Forwards change notifications, versioning, cache, owner and batch calls from the unified file
 * system to the concrete component systems behind it. Path-based calls resolve the path with
 * ResolveComponentAndPath. They then ask the resolved component for the matching service interface
 * with AsService, and do nothing or return null or false when either is missing. Whole-system
 * calls such as StopListen, PauseListen, ResumeListen and SetCacheContext go to every component
 * that offers the service. Batch calls group paths by resolved component, so each component gets
 * one call for its share of the paths.
 */
namespace GalrozaOne.IO.FS9;

using GalrozaOne.Aspect;
using GalrozaOne.Collections;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

/// <summary>
/// Special "file system" that is really a unified composition of several concrete ones
/// </summary>
public partial class UnifiedFileSystem9 : 
  IBatchFileSystem9, ICacheFileSystem9, ICopyFileSystem9, IOwnerFileSystem9, INameFileSystem9, IFileComponentSystem9, ISnapshotComponentSystem9, IApiKeysFileSystem,
  INotifyFileSystem9, IAttributesFileSystem9, IVersionFileSystem9, IChangeBlockFileSystem9, IFragmentFileSystem9, IResilientChangeTrackingFileSystem, IChildrenComponentSystem, IAtomicFileSystem
{
    /// <summary>
    /// Called when filesystem has changes
    /// </summary>
    private void OnNotify(object? sender, NotifyFileSystem9EventArgs e)
    {
        // Re-raises a component's change event with the unified system as sender, keeping the
        // component's event arguments unchanged.
        EventUtility.Raise(entryChangedHandler, this, e);
    }

    /// <inheritdoc />
    public bool Listen(AnyPath anyPath, bool recursive, bool useQueue)
    {
        var (system, path) = ResolveComponentAndPath(anyPath, null, LookupMode.Writable);
        // The `is true` test turns the null from a missing component or missing notify service
        // into false, so true means the component itself accepted the listen request.
        return (system?.AsService<INotifyFileSystem9>())?.Listen(path, recursive, useQueue) is true;
    }

    /// <inheritdoc />
    public bool StopListen(AnyPath anyPath)
    {
        var (system, path) = ResolveComponentAndPath(anyPath, null, LookupMode.Writable);
        return (system?.AsService<INotifyFileSystem9>())?.StopListen(path) is true;
    }

    /// <inheritdoc />
    public void StopListen()
    {
        // No path is resolved here: every component that supports notification stops all of its
        // listeners.
        fileSystems.OfService<INotifyFileSystem9>().ForEach(fs => fs.StopListen());
    }
    
    /// <inheritdoc />
    public void PauseListen()
    {
        fileSystems.OfService<INotifyFileSystem9>().ForEach(fs => fs.PauseListen());
    }

    /// <inheritdoc />
    public void ResumeListen()
    {
        fileSystems.OfService<INotifyFileSystem9>().ForEach(fs => fs.ResumeListen());
    }

    /// <inheritdoc />
    public void SetVersionAttributes(AnyPath path, DateTime? version = null, EntryVersionAttributes removeAttributes = EntryVersionAttributes.None,
        EntryVersionAttributes setAttributes = EntryVersionAttributes.None, DateTime? lastWriteTime = null, DateTime? creationTime = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var (system, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Writable);
        // Passes ToAnyPath(path, entryPath) rather than the bare entry path; the call is silently
        // skipped when no component or no attributes service is found.
        system?.AsService<IAttributesFileSystem9>()
            ?.SetVersionAttributes(ToAnyPath(path, entryPath), version, removeAttributes, setAttributes,
                lastWriteTime, creationTime, transactionSource, identitySource);

    }

    /// <inheritdoc />
    public ImmutableArray<EntryVersionEvent>? GetLatestVersionEvent(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Uses a readable lookup, unlike the writable lookups in Listen and the setters, and
        // returns null when nothing resolves.
        var (system, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Readable);
        return system?.AsService<IVersionFileSystem9>()
            ?.GetLatestVersionEvent(entryPath, access, transactionSource, identitySource);
    }

    /// <inheritdoc />
    public void RefreshCache(AnyPath directoryPath)
    {
        var (system, entryPath) = ResolveComponentAndPath(directoryPath, null, LookupMode.Writable);
        system?.AsService<ICacheFileSystem9>()
            ?.RefreshCache(entryPath);
    }
    
    /// <inheritdoc />
    public void SetCacheContext(string contextID)
    {
        fileSystems.OfService<ICacheFileSystem9>().ForEach(fs => fs.SetCacheContext(contextID));
    }

    /// <inheritdoc />
    public object? GetOwner(AnyPath path)
    {
        // Uses a writable lookup even though the owner is only read here.
        var system = ResolveComponentAndPath(path, null, LookupMode.Writable).Item1;
        if (system == null)
            return null;
        // The original unified path, not the component's entry path, is handed to the owner
        // service; SetOwner below does the same.
        return system.AsService<IOwnerFileSystem9>()?.GetOwner(path);
    }

    /// <inheritdoc />
    public void SetOwner(AnyPath path, object? owner)
    {
        var system = ResolveComponentAndPath(path, null, LookupMode.Writable).Item1;
        if (system == null)
            return;
        system.AsService<IOwnerFileSystem9>()?.SetOwner(path, owner);
    }

    /// <inheritdoc />
    public int BatchSize => fileSystems.OfService<IBatchFileSystem9>().Aggregate(100, (s, e) => Math.Min(s, e.BatchSize));

    /// <inheritdoc />
    public ImmutableArray<EntryPath> TryPreload(IEnumerable<AnyPath> paths, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        var readPaths = paths.Read();
        var pathsAndSystems = readPaths.Select(p => (Path: p, SystemAndEntryPath: ResolveComponentAndPath(p, null, LookupMode.Writable)));
        var systems = pathsAndSystems
            .Select(_ => (Path: _.Path, EntryPath: _.SystemAndEntryPath.Item2, System: _.SystemAndEntryPath.Item1))
            .GroupBy(_ => new NonNullKey<IComponentSystem9?>(_.System), _ => _)
            .Read();
        // add to map every path that were done
        var map = systems.SelectMany(_=>_).ToSafeDictionary(_ => _.Path, _ => _.EntryPath);
        foreach (var batchSystem in systems.Where(_=>_.Key.Key is not null))
        {
            var fs = batchSystem.Key.Key.AsService<IBatchFileSystem9>();
            if (fs is null)
                continue;
            // One preload call per component, carrying only that component's entry paths.
            var loadedEntryPaths = fs.TryPreload(batchSystem.Select(_=>(AnyPath)_.EntryPath), transactionSource, identitySource);
            foreach (var loadedEntryPath in loadedEntryPaths)
                map[loadedEntryPath] = loadedEntryPath;
        }
        // The result has one element per input path, in input order; AsImmutableArray wraps the
        // new array without copying it.
        return ImmutableCollectionsMarshal.AsImmutableArray(readPaths
            .Select(_ => map.GetValueOrDefault(_))
            .ToArray());
    }

    /// <inheritdoc />
    public bool TryDelete(IEnumerable<AnyPath> paths, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        var result = true;
        var systems = GroupByComponent(paths).Read();
        foreach (var batchSystem in systems)
        {
            var fs = (batchSystem.Key.Key?.AsService<IBatchFileSystem9>());
            if (fs is null)
            {
                // A group with no component, or whose component lacks batch support, makes the
                // overall result false, but the remaining groups are still processed.
                result = false;
                continue;
            }

            // The call comes before `&& result`, so each component's delete still runs after an
            // earlier failure; for example, false from the first group and true from the second
            // leaves false, yet both deletes run.
            result = fs.TryDelete(batchSystem.Select(a => (AnyPath)a.Item2), access, transactionSource, identitySource) && result;
        }
        return result;
    }

    /// <inheritdoc />
    public string? GetBatchID(AnyPath path)
    {
        var (system, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Readable);
        if (system == null)
            return null;
        // Readable lookup; null when the path resolves to no component or the component has no
        // batch service.
        return system.AsService<IBatchFileSystem9>()?.GetBatchID(entryPath);
    }

    /// <summary>
    /// Resolves each item's path with a writable lookup and groups the (item, entry path) pairs by
    /// component; items that resolve to no component share the null-key group.
    /// </summary>
    private IEnumerable<IGrouping<NonNullKey<IComponentSystem9?>, (T, EntryPath)>> GroupByComponent<T>(IEnumerable<T> items, Func<T, EntryPath> getPath)
    {
        // ReSharper disable once CognitiveComplexity
        return items.Select(d => (Item: d, FsAndPath: ResolveComponentAndPath(getPath.Invoke(d), null, LookupMode.Writable)))
            .Select(d => (d, Value: (d.Item, d.FsAndPath.Item2)))
            .GroupBy(_ => new NonNullKey<IComponentSystem9?>(_.d.FsAndPath.Item1), _ => _.Value);
    }
}
