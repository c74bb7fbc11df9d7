using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

/// <summary>
/// An union selection size collector, one selection size per selection set.
/// </summary>
internal sealed class SelectionSizeTable
{
    /// <summary>
    /// Keyed by selection set ID, and every read or write of this map happens under a lock on the
    /// map itself, so callers on several threads can add to the same table.
    /// </summary>
    private readonly Dictionary<string, SelectionSize> _selectionSizes = new();

    /// <summary>
    /// Gets the selection size
    /// </summary>
    public SelectionSize[] GetAll()
    {
        lock (_selectionSizes)
            return _selectionSizes.Values.ToArray();
    }

    /// <summary>
    /// Adds an entry to the selections.
    /// </summary>
    /// <param name="selectionSetID">The selection set identifier.</param>
    /// <param name="entrySize">Size of the entry.</param>
    /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
    public void SetFromEntry(string selectionSetID, EntrySize? entrySize, bool isDirectory)
    {
        // Each entry adds one to either Directories or Files. LogicalSize uses the logical length,
        // then the main data fork length, and is null when the entry size is null.
        Put(selectionSetID, new SelectionSize
        {
            SelectionSetID = selectionSetID,
            Directories = isDirectory ? 1 : 0,
            Files = isDirectory ? 0 : 1,
            LogicalSize = entrySize?.LogicalLength ?? entrySize?.MainDataForkLength,
            IsComplete = true,
        });
    }

    /// <summary>
    /// Adds the specified selection set identifier.
    /// </summary>
    /// <param name="selectionSetID">The selection set identifier.</param>
    /// <param name="selectionSize">
    /// Size of the selection.
    /// </param>
    public void Put(string selectionSetID, SelectionSize selectionSize)
    {
        // The record copy forces the stored SelectionSetID to match the key, so the ID check in
        // UnionSelectionSize always passes for values added here. The read-merge-write sequence
        // stays inside the lock so no other thread's add is lost.
        lock (_selectionSizes)
            _selectionSizes[selectionSetID] = UnionSelectionSize(_selectionSizes.TryGetOrDefault(selectionSetID), selectionSize with { SelectionSetID = selectionSetID });
    }

    /// <summary>
    /// Unions the selection size.
    /// </summary>
    /// <param name="selectionSize0">The selection size0.</param>
    /// <param name="selectionSize1">The selection size1.</param>
    /// <exception cref="InvalidOperationException"></exception>
    private static SelectionSize UnionSelectionSize(SelectionSize selectionSize0, SelectionSize selectionSize1)
    {
        // A missing side (such as no stored entry yet) returns the other side unchanged, without
        // building a new record.
        if (selectionSize0 == null)
            return selectionSize1;
        if (selectionSize1 == null)
            return selectionSize0;

        // Only sizes from the same selection set may be merged.
        if (selectionSize0.SelectionSetID != selectionSize1.SelectionSetID)
            throw new InvalidOperationException();

        // Counts add up, and IsComplete stays true only if both sides are complete. For example, 2
        // files + 3 files with one side incomplete gives 5 files, not complete.
        return new SelectionSize
        {
            LogicalSize = selectionSize0.LogicalSize.AddWeakNull(selectionSize1.LogicalSize),
            Directories = selectionSize0.Directories + selectionSize1.Directories,
            Files = selectionSize0.Files + selectionSize1.Files,
            IsComplete = selectionSize0.IsComplete && selectionSize1.IsComplete,
            SelectionSetID = selectionSize0.SelectionSetID
        };
    }

    /// <summary>
    /// Unions the specified selection set identifier.
    /// </summary>
    /// <param name="unionSelectionSizeCollector0">The union selection size collector0.</param>
    /// <param name="unionSelectionSizeCollector1">The union selection size collector1.</param>
    public static SelectionSizeTable operator +(SelectionSizeTable unionSelectionSizeCollector0, SelectionSizeTable unionSelectionSizeCollector1)
    {
        // A null operand returns the other table itself, not a copy, so the result can share state
        // with an operand.
        if (unionSelectionSizeCollector0 == null)
            return unionSelectionSizeCollector1;
        if (unionSelectionSizeCollector1 == null)
            return unionSelectionSizeCollector0;

        var result = new SelectionSizeTable();

        // Each source is locked only while it is read, and the two locks are never held together.
        // Copying both into a new table leaves both operands unchanged.
        lock (unionSelectionSizeCollector0._selectionSizes)
            foreach (var selectionSize in unionSelectionSizeCollector0._selectionSizes)
                result.Put(selectionSize.Key, selectionSize.Value);

        lock (unionSelectionSizeCollector1._selectionSizes)
            foreach (var selectionSize in unionSelectionSizeCollector1._selectionSizes)
                result.Put(selectionSize.Key, selectionSize.Value);

        return result;
    }
}
