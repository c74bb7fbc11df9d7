/*
 * Equality of read-only collections by count, then by items in order, with a hash combining every
 * item so that equal collections hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Collections;

/// <summary>
/// Compares read-only collections by their items, in order.
/// </summary>
public class ReadOnlyCollectionEqualityComparer<TItem> : IEqualityComparer<IReadOnlyCollection<TItem>>
{
    public static readonly ReadOnlyCollectionEqualityComparer<TItem> Default = new();

    private readonly IEqualityComparer<TItem> _itemComparer = EqualityComparer<TItem>.Default;

    public bool Equals(IReadOnlyCollection<TItem>? x, IReadOnlyCollection<TItem>? y)
    {
        if (ReferenceEquals(x, y))
            return true;
        // Counts are compared first, so collections of different sizes fail without walking their
        // items; null against non-null is unequal.
        if (x is null || y is null || x.Count != y.Count)
            return false;
        return x.SequenceEqual(y, _itemComparer);
    }

    public int GetHashCode(IReadOnlyCollection<TItem> collection)
    {
        var hash = new HashCode();
        // Items are added in order, so [1, 2] and [2, 1] usually hash differently.
        foreach (var item in collection)
            hash.Add(item, _itemComparer);
        return hash.ToHashCode();
    }
}
