using System;
using System.Collections.Generic;
using GalrozaOne.Dbm;
using GalrozaOne.Events;

namespace GalrozaOne.IO.FS9.Catalog;

/// <summary>
/// Raw storage for catalog children
/// </summary>
public interface IRawEntryCatalog : IDisposable
{
    /// <summary>
    /// Gets the children of the specified directory.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <returns>Raw children</returns>
    IEnumerable<EntryCatalogChild> GetChildren(EntryPath directoryPath);
}

/// <summary>
/// Raw catalog, updated by whole directories
/// </summary>
public interface IBatchRawEntryCatalog : IRawEntryCatalog
{
    /// <summary>
    /// Gets the defragment event.
    /// </summary>
    WeakEvent<DbmDefragmentEventArgs> Defragment { get; }

    /// <summary>
    /// Sets the children of the specified directory.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <param name="rawChildren">The raw children.</param>
    void SetChildren(EntryPath directoryPath, IEnumerable<EntryCatalogChild> rawChildren);

    /// <summary>
    /// Removes the specified directory.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    void Remove(EntryPath directoryPath);
}

/// <summary>
/// Raw catalog, updated entry by entry
/// </summary>
public interface IFineRawEntryCatalog : IRawEntryCatalog
{
    /// <summary>
    /// Updates the specified entry.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="entry">The entry.</param>
    void Update(EntryPath entryPath, EntryCatalogChild entry);

    /// <summary>
    /// Updates the specified entries.
    /// </summary>
    /// <param name="parentDirectory">The parent directory.</param>
    /// <param name="entries">The entries.</param>
    void Update(EntryPath parentDirectory, IEnumerable<EntryCatalogChild> entries);

    /// <summary>
    /// Gets the stored directories, with their date.
    /// </summary>
    /// <returns>Directories</returns>
    IEnumerable<(EntryPath, DateTime)> GetDirectories();

    /// <summary>
    /// Removes the specified directory.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    void Remove(EntryPath directoryPath);
}
