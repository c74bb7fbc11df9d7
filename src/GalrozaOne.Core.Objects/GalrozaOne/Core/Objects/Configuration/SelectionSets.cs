using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Configuration;

/// <summary>
/// Selection set record
/// </summary>
[DataContract(Name = nameof(SelectionSets))]
public class SelectionSets : IEquatable<SelectionSets>
{
    /// <summary>
    /// List of selection sets, or null to refer to all selection sets
    /// </summary>
    public SelectionSets(IEnumerable<SelectionSetSummary> selectionSets)
        => Sets = selectionSets?.Select(a => a.Clone()).ToImmutableArray();

    /// <summary>
    /// List of selection sets, or null to refer to all selection sets
    /// </summary>
    [DataMember(Name = nameof(Sets), EmitDefaultValue = false)]
    public ImmutableArray<SelectionSetSummary>? Sets { get; init; }

    /// <summary>
    /// A null Sets means every selection set, not none.
    /// </summary>
    public bool AllSets => Sets == null;

    #region equality
    public bool Equals(SelectionSets other)
    {
        if (other == null)
            return false;
        // Null and empty compare as different, matching the distinction made by AllSets.
        return Sets.SafeSequenceEqual(other.Sets);
    }

    public override bool Equals(object obj) => Equals(obj as SelectionSets);

    /// <summary>
    /// Uses -1 for "all sets"; otherwise each element hash is mixed in order after rotating the
    /// accumulator by 3 bits.
    /// </summary>
    public override int GetHashCode()
        => (Sets == null)
            ? -1
            : Sets.Value.Aggregate(0, (a, b) => a.RotateLeft(3) ^ b.GetHashCode())
        ;
    #endregion

    /// <summary>
    /// True for "all sets" (null) and for any non-empty list; false only for an empty list.
    /// </summary>
    public bool Any()
        => Sets is not { Length: 0 };
}
