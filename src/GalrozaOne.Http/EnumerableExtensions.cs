using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

static class EnumerableExtensions
{
    /// <summary>
    /// Foreaches over the specified items.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="action">The action.</param>
    public static void ForEachItem<TItem>(this IEnumerable<TItem> items, Action<TItem> action)
    {
        foreach (var item in items)
            action(item);
    }

    /// <summary>
    /// Gets the index matching the predicate.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="predicate">The predicate.</param>
    public static int? FindIndex<TItem>(this IEnumerable<TItem> items, Func<TItem, bool> predicate)
    {
        var index = 0;
        // The index counts every enumerated item, so it is the zero-based position in enumeration
        // order; the sequence is read only up to the first match.
        foreach (var item in items)
        {
            if (predicate(item))
                return index;
            index++;
        }
        // Null rather than -1 means no item matched, including an empty sequence.
        return null;
    }

    public static bool SequenceEqualOrBothNull<TItem>(this IEnumerable<TItem> one, IEnumerable<TItem> another)
    {
        // Two missing sequences count as equal; one missing and one present never do.
        if (one == null && another == null)
            return true;

        if (one == null || another == null)
            return false;

        return one.SequenceEqual(another);
    }
}
