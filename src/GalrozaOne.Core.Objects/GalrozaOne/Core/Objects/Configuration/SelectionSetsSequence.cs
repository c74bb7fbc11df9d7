using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Configuration;

/// <summary>
/// A time sequence of selection sets (for past contacts).
/// </summary>
[DataContract(Name = nameof(SelectionSetsSequence))]
public class SelectionSetsSequence
{
    /// <summary>
    /// Each element is the selection at one point in time.
    /// </summary>
    [DataMember(Name = nameof(Sets))]
    public ImmutableArray<SelectionSets> Sets { get; init; }

    /// <summary>
    /// Creates a selection set sequence from a sequence of selection sets.
    /// </summary>
    public SelectionSetsSequence(IEnumerable<SelectionSets> sets)
        => Sets = ImmutableCollectionsMarshal.AsImmutableArray(sets.ToArray());


    /// <summary>
    /// Turns a <see cref="SelectionSetSummary"/> sequence to a <see cref="SelectionSetsSequence"/>.
    /// </summary>
    public static SelectionSetsSequence FromSequence(IEnumerable<SelectionSetSummary> selectionSets)
        => selectionSets != null
            ? new SelectionSetsSequence(selectionSets.Select(a => new SelectionSets(new [] { a })))
            : new SelectionSetsSequence([new SelectionSets(null)])
        ;
}
