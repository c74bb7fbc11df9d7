/*
 * Treats a missing selection set sequence as one entry that means all sets. Flatten merges a
 * sequence into a single SelectionSets.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Core.Objects.Configuration;

public static class SelectionSetsSequenceExtensions
{
    public static IEnumerable<SelectionSets> EnumerateSelectionSets(this SelectionSetsSequence selectionSetsSequence)
        => selectionSetsSequence != null ? selectionSetsSequence.Sets : [new SelectionSets(null)];

    /// <summary>
    /// Flattens a selection set sequence to a selection set
    /// </summary>
    /// <param name="selectionSetsSequence">The selection sets sequence.</param>
    public static SelectionSets Flatten(this SelectionSetsSequence selectionSetsSequence)
    {
        // A null sequence means all sets, the same as in EnumerateSelectionSets.
        if (selectionSetsSequence == null)
            return new SelectionSets(null);

        // If any entry means all sets, the merged result means all sets too.
        if (selectionSetsSequence.Sets.Any(a => a.AllSets))
            return new SelectionSets(null);
        // Here every entry lists its sets, since none has AllSets. They are joined and duplicates
        // are dropped by ID, label and color. For example, [A] and [A, B] give A, B.
        return new SelectionSets(selectionSetsSequence.Sets.SelectMany(a => a.Sets!.Value).Distinct());
    }
}
