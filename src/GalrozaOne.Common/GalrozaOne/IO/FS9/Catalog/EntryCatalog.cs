using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GalrozaOne.Diagnostic;
using GalrozaOne.Threading;

namespace GalrozaOne.IO.FS9.Catalog;

/// <summary>
/// Called on each entry loaded by IEntryCatalog.GetChildren, with the directory the entry was
/// loaded from. The returned value is used in place of the loaded one, so it may be the same
/// instance or a replacement. Entries in the returned dictionary are keyed by name, so a
/// replacement is expected to describe the same child under the same parent. The delegate itself
/// declares no class or IEntryCatalogEntry constraint; that constraint comes only from the catalog
/// that uses it.
/// </summary>
public delegate TEntry EntryCatalogPostLoad<TEntry>(EntryPath parent, TEntry loadedEntry);

/// <summary>
/// Cache use strategy to determines whether to remove elements after consumption or to retain them.
/// </summary>
public enum EntryCatalogStrategy
{
    /// <summary>
    /// Delegate to class implementation.
    /// </summary>
    Default,

    /// <summary>
    /// Clear the cache after one-time use.
    /// </summary>
    SingleUse,

    /// <summary>
    /// Retain the cached elements for the server to use.
    /// </summary>
    Reuse
}

/// <summary>
/// Entry catalog, to be externalized
/// </summary>
/// <typeparam name="TEntry">Type of the entry.</typeparam>
public interface IEntryCatalog<TEntry> : IDisposable
    where TEntry : class, IEntryCatalogEntry
{
    /// <summary>
    /// Gets a value indicating whether this instance has cache.
    /// </summary>
    /// <value><c>true</c> if this instance has cache; otherwise, <c>false</c>.</value>
    bool HasCache { get; }

    /// <summary>
    /// Gets the children.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <param name="strategy">The strategy when loading cached elements.</param>
    /// <param name="postLoad">Modifier to apply to each loaded element</param>
    /// <returns>Children</returns>
    IReadOnlyDictionary<string, TEntry> GetChildren(EntryPath directoryPath, EntryCatalogStrategy strategy = EntryCatalogStrategy.Default,
        EntryCatalogPostLoad<TEntry>? postLoad = null);

    /// <summary>
    /// Sets cache for the specified directory.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <param name="directoryContent">Content of the directory.</param>
    /// <param name="strategy">The strategy.</param>
    void Set(EntryPath directoryPath, IEnumerable<TEntry> directoryContent, EntryCatalogStrategy strategy = EntryCatalogStrategy.Default);

    /// <summary>
    /// Updates the specified cached entries.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="strategy">The strategy.</param>
    void Update(TEntry entry, EntryCatalogStrategy strategy = EntryCatalogStrategy.Default);

    /// <summary>
    /// Updates the specified cached entries.
    /// </summary>
    /// <param name="parentDirectory">The parent directory.</param>
    /// <param name="entries">The entries.</param>
    /// <param name="strategy">The strategy.</param>
    void Update(EntryPath parentDirectory, IEnumerable<TEntry> entries, EntryCatalogStrategy strategy = EntryCatalogStrategy.Default);

    /// <summary>
    /// Flushes cache to persistent storage
    /// </summary>
    void Flush();

    /// <summary>
    /// Refreshes cache for the specified directory path.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    void Refresh(EntryPath directoryPath);

    /// <summary>
    /// Invalidates the cache for the specified directory path.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    void Invalidate(EntryPath? directoryPath = null);
}
