/*
 * In-memory cache of directory listings, keyed by directory path, with each listing mapping child
 * name to entry. Set replaces a directory's listing outright. Both Update overloads merge entries
 * into a copy of the cached listing, or into a new one on a miss, and store it back. Invalidate
 * and Refresh both drop one path, or clear everything when the path is null. GetChildren ignores
 * strategy and onLoad and returns only what is cached, or null. Flush and Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Cache;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Catalog;

public class MemoryEntryCatalog<TEntry> : IEntryCatalog<TEntry> where TEntry : class, IEntryCatalogEntry
{
    private readonly ICache<EntryPath, Dictionary<string, TEntry>> _entries;

    public MemoryEntryCatalog(ICache<EntryPath, Dictionary<string, TEntry>> entries = null, TimeSpan? entryLifeTime = null)
    {
        // 5 minutes is default lifetime
        _entries = entries ?? new MemoryCache<EntryPath, Dictionary<string, TEntry>>(entryLifeTime ?? 5.Minutes(), false);
    }

    bool IEntryCatalog<TEntry>.HasCache => true;

    void IDisposable.Dispose()
    {
    }

    void IEntryCatalog<TEntry>.Flush()
    {
    }

    void IEntryCatalog<TEntry>.Invalidate(EntryPath entryPath)
    {
        Invalidate(entryPath);
    }

    void IEntryCatalog<TEntry>.Refresh(EntryPath entryPath)
    {
        Invalidate(entryPath);
    }

    private void Invalidate(EntryPath entryPath)
    {
        if (entryPath == null)
        {
            _entries.Clear();
            return;
        }

        _entries.Remove(entryPath);
    }

    IReadOnlyDictionary<string, TEntry>
        IEntryCatalog<TEntry>.GetChildren(EntryPath entryPath, EntryCatalogStrategy strategy,
            EntryCatalogPostLoad<TEntry> onLoad)
    {
        return _entries.TryGet(entryPath, out var entries) ? entries : null;
    }
    void IEntryCatalog<TEntry>.Set(EntryPath entryPath, IEnumerable<TEntry> childrenEntries,
        EntryCatalogStrategy strategy)
    {
        // ToDictionary throws if two children share a name, whereas the Update paths let a later
        // entry overwrite an earlier one.
        _entries.Set(entryPath, childrenEntries.ToDictionary(e => e.Path.Name));

    }

    void IEntryCatalog<TEntry>.Update(TEntry entry, EntryCatalogStrategy strategy)
    {
        // The entry is merged into its parent's listing under its own name, leaving siblings
        // untouched.
        SetDirectory(entry.Path.GetParent(), [entry]);
    }

    void IEntryCatalog<TEntry>.Update(EntryPath entryPath, IEnumerable<TEntry> childrenEntries,
        EntryCatalogStrategy strategy)
    {
        SetDirectory(entryPath, childrenEntries);
    }

    private void SetDirectory(EntryPath entryPath, IEnumerable<TEntry> childrenEntries)
    {
        Dictionary<string, TEntry> directoryEntry;
        if (_entries.TryGet(entryPath, out directoryEntry))
            directoryEntry = new(directoryEntry);
        else
            directoryEntry = [];
        foreach (var entry in childrenEntries)
            directoryEntry[entry.Path.Name] = entry;
        _entries.Set(entryPath, directoryEntry);
    }
}
