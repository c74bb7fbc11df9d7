/*
 * Compares two sequences item by item, in order, through SequenceEqual.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Collections;

/// <summary>
/// Compares sequences item by item.
/// </summary>
public class EnumerableComparer
{
    public static readonly EnumerableComparer Default = new();

    /// <summary>
    /// With no item comparer given, the item type's default equality is used, so [1, 2] and [1, 2]
    /// are equal but [1, 2] and [2, 1] are not.
    /// </summary>
    public bool Equals<TItem>(IEnumerable<TItem> a, IEnumerable<TItem> b, IEqualityComparer<TItem>? itemComparer = null)
        => a.SequenceEqual(b, itemComparer ?? EqualityComparer<TItem>.Default);
}
