using System;
using System.Collections.Generic;
using System.Linq;

static class CollectionExtensions2
{
    /// <summary>
    /// Unique add
    /// </summary>
    /// <param name="collection">The collection.</param>
    /// <param name="item">The item.</param>
    /// <returns></returns>
    public static bool TryAdd<TItem>(this ICollection<TItem> collection, TItem item)
    {
        // Contains is linear on lists, so adding n items this way costs O(n²). Duplicates return
        // false and leave the collection unchanged.
        if (collection.Contains(item))
            return false;
        collection.Add(item);
        return true;
    }

    /// <summary>
    /// Adds the specified items.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="collection">The collection.</param>
    /// <param name="items">The items.</param>
    public static void AddRange<TItem>(this ISet<TItem> collection, IEnumerable<TItem> items)
    {
        // ISet.Add ignores duplicates, so repeated items are dropped silently.
        EnumerableExtensions.ForEachItem(items, _ => collection.Add(_));
    }

    /// <summary>
    /// Adds the range.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="collection">The collection.</param>
    /// <param name="items">The items.</param>
    public static void AddRange<TItem>(this ICollection<TItem> collection, IEnumerable<TItem> items)
    {
        // List gets its bulk AddRange, which can grow capacity once; other collections are filled
        // item by item.
        if (collection is List<TItem> list)
            list.AddRange(items);
        else
            EnumerableExtensions.ForEachItem(items, _ => collection.Add(_));
    }

    /// <summary>
    /// Sets the specified items.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="collection">The collection.</param>
    /// <param name="items">The items.</param>
    public static void ReplaceAll<TItem>(this ICollection<TItem> collection, IEnumerable<TItem> items)
    {
        // If items enumerates this same collection, clearing first leaves it empty.
        collection.Clear();
        collection.AddRange(items);
    }
}
