using System;
using System.Collections.Generic;

namespace GalrozaOne.IO.FS9.Catalog;

/// <summary>
/// Event data for a directory's entries loaded from a persistent catalog, together with two
/// name-to-object dictionaries, Volatile and Session. A handler can set Valid to false to mark
/// those entries unusable.
/// </summary>
public class PersistentEntryCatalogGetChildrenEventArgs<TEntry> : EventArgs where TEntry : class, IEntryCatalogEntry
{
    private readonly EntryPath _directoryPath;
    private readonly IDictionary<string, object> _volatile;
    private readonly IDictionary<string, object> _session;
    private readonly IReadOnlyDictionary<string, TEntry> _entries;
    /// <summary>
    /// Starts true, so results count as valid unless some handler sets it to false.
    /// </summary>
    private bool _valid = true;

    public PersistentEntryCatalogGetChildrenEventArgs(EntryPath directoryPath, IDictionary<string, object> @volatile, IDictionary<string, object> session, IReadOnlyDictionary<string, TEntry> entries)
    {
        // The dictionaries are stored as references, not copied, so a handler's changes to
        // Volatile or Session are seen by whoever passed them in.
        _volatile = @volatile;
        _session = session;
        _entries = entries;
        _directoryPath = directoryPath;
    }

    public EntryPath DirectoryPath => _directoryPath;

    public IDictionary<string, object> Volatile => _volatile;

    public IDictionary<string, object> Session => _session;

    public IReadOnlyDictionary<string, TEntry> Entries => _entries;

    /// <summary>
    /// Gets or sets whether the results from the persistent catalog are valid.
    /// </summary>
    public bool Valid { get => _valid; set => _valid = value; }
}
