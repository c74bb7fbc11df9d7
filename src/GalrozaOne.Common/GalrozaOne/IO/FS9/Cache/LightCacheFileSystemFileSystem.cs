/*
 * Keeps the cache in step with the inner file system during writes and deletes. Create opens the
 * inner stream, drops the entry's cached values and returns a LightEntryStream that buffers every
 * fork. When that stream is disposed, PutStreamInCache copies the buffers into the inner stream,
 * caches small content and updates the parent's child list. Delete clears the entry's keys and the
 * parent's list, then deletes in the inner file system. Other calls pass straight through to the
 * inner file system.
 */
using System.Collections.Immutable;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Cache;

partial class LightCacheFileSystem
{
    /// <inheritdoc />
    public void CheckConnection(AnyPath path, ConnectionCheckType checkType)
    {
        _innerFileSystem.CheckConnection(path, checkType);
    }

    /// <inheritdoc />
    public EntryPath? TryParse(AnyPath path, bool prefetchEntry = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => ((IComponentSystem9)_innerFileSystem).TryParse(path, prefetchEntry, transactionSource, identitySource);

    /// <summary>
    /// Throws ArgumentException instead of returning null, so callers always get an EntryPath.
    /// </summary>
    private EntryPath ForceTryParse(AnyPath path, bool prefetchEntry, TransactionSource? transactionSource, IdentitySource? identitySource)
        => TryParse(path, prefetchEntry, transactionSource, identitySource) ?? throw new ArgumentException("Can’t parse path", nameof(path));

    /// <inheritdoc />
    public bool CanCreate(AnyPath path) => _innerFileSystem.CanCreate(path);

    /// <inheritdoc />
    public EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
    {
        var entryPath = ForceTryParse(path, false, transactionSource, identitySource);
        var stream = _innerFileSystem.Create(entryPath, version, access, type, attributes, transactionSource, identitySource);
        // The entry's content, children, versions and display keys are removed as soon as the
        // write starts.
        ClearCacheForEntry(entryPath, false);
        // the entry may change, people shouldn’t use it, it’s only a stream
        var cacheStream = new LightEntryStream(stream, transactionSource, identitySource);
        // The flush reads the buffered fork streams, so it must run while they are still open.
        cacheStream.Disposing += (_, _) =>
        {
            PutStreamInCache(cacheStream, stream);
        };
        return cacheStream;
    }

    private void PutStreamInCache(LightEntryStream cacheStream, EntryStream innerStream)
    {
        // When data has been written, we put it into the cache
        var contentCacheKey = GenerateCacheKey(cacheStream.EntryPath, "content");
        var mainFork = cacheStream.GetMainFork();
        var entryStream = mainFork.GetEntryStream();
        // Content up to 1 MiB is read into memory once, written to the inner stream and cached
        // with its MIME type, path and version. Larger content is streamed across and its key
        // removed, so no reader sees an older cached copy.
        if (entryStream.Length <= UnitsUtility.MiB(1))
        {
            entryStream.SeekToBegin();
            var contentBytes = entryStream.ReadAllBytes((int)entryStream.Length);
            innerStream.Write(contentBytes);
            SetStandard(contentCacheKey, new LightCacheFileSystemStreamData
            {
                Data = contentBytes,
                MimeType = cacheStream.MimeType,
                Path = cacheStream.EntryPath.ShallowClone(),
                Version = cacheStream.Version
            });
        }
        else
        {
            // too large, remove from cache
            entryStream.SeekToBegin();
            entryStream.CopyTo(innerStream);
            RemoveCache(contentCacheKey);
        }

        // write other forks
        foreach (var forkPair in cacheStream.GetForksInOrder())
        {
            var entryFork = forkPair.Item1;
            var forkState = forkPair.Item2;
            // Main data was already copied above; only the extra forks are created on the inner
            // stream, in precedence order.
            if (entryFork.IsMainData()) continue;
            using var forkStream = _innerFileSystem.CreateFork(innerStream, entryFork, EntryAccess.Write, forkState.GetTransactionSource(), forkState.GetIdentitySource());
            forkState.GetEntryStream().SeekToBegin();
            forkState.GetEntryStream().CopyTo(forkStream);
        }

        // reset good parent children cache
        ClearCacheForParent(cacheStream.EntryPath.GetParent(), e => [.. e.Union([cacheStream.EntryPath], PathComparer())], mainFork.GetTransactionSource(), mainFork.GetIdentitySource());

        // The inner stream is disposed only after every fork has been written.
        innerStream.Dispose();
    }

    /// <inheritdoc />
    public EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
        => ((LightEntryStream)entryStream).GetOrCreateFork(entryFork, transactionSource, identitySource);

    /// <inheritdoc />
    public EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Main data is routed through Open; other forks are read from the inner file system
        // without caching.
        if (entryFork.IsMainData())
            return Open(path, version, access, transactionSource, identitySource);
        return _innerFileSystem.OpenFork(path, entryFork, version, access, transactionSource, identitySource);
    }

    /// <inheritdoc />
    public IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => _innerFileSystem.GetForks(path, version, access, transactionSource, identitySource);

    /// <inheritdoc />
    public void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = ForceTryParse(path, false, transactionSource, identitySource);
        // Cache clearing happens before the inner delete; with recurse, every descendant's keys
        // are removed too.
        ClearCacheForEntry(entryPath, recurse);
        var parentPath = entryPath.GetParent();
        // A root entry has no parent list to update.
        if (parentPath != null)
            ClearCacheForParent(parentPath, l => [.. l.Except([entryPath], PathComparer())], transactionSource, identitySource);
        _innerFileSystem.Delete(entryPath, version, access, recurse, transactionSource, identitySource);
    }

    private void ClearCacheForEntry(EntryPath entryPath, bool recurse)
    {
        // Descends depth first into the children listed by GetDataChildren; a null list stops the
        // descent.
        if (recurse)
            GetDataChildren(entryPath).Item1?.ForEach(p => ClearCacheForEntry(p, true));
        foreach (var property in CachedProperties)
            RemoveCache(GenerateCacheKey(entryPath, property));
    }
}
