using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Extensions for collections
    /// </summary>
    public static partial class CollectionExtensions
    {
        /// <summary>
        /// Adds the item (when not contained).
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="item">The item.</param>
        /// <param name="comparer">The comparer.</param>
        /// <returns>
        /// Whether something was added
        /// </returns>
        public static bool AddOnce<TItem>(this ICollection<TItem> collection,
            TItem item, IEqualityComparer<TItem> comparer = null)
        {
            // A null comparer falls back to the default equality for TItem.
            comparer = comparer ?? EqualityComparer<TItem>.Default;
            // Contains scans the whole collection, so each add costs a linear search.
            if (collection.Contains(item, comparer))
                return false;
            collection.Add(item);
            return true;
        }

        /// <summary>
        /// Adds the range.
        /// Use internal adding if any was available
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items.</param>
        /// <returns><c>true</c> if true range is implemented for this collection, <c>false</c> if individual adding</returns>
        public static bool AddRange<TItem>(this ICollection<TItem> collection, IEnumerable<TItem> items)
        {
            // List and IRangeCollection take the range in one call; any other collection gets
            // items one at a time.
            if (collection is List<TItem> list)
            {
                list.AddRange(items);
                return true;
            }
            if (collection is IRangeCollection<TItem> rangeCollection)
            {
                rangeCollection.AddRange(items);
                return true;
            }
            // The return value only says which path ran, not whether anything was added.
            items.ForEach(collection.Add);
            return false;
        }

        /// <summary>
        /// Sets the range.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items.</param>
        /// <returns><c>true</c> if true range is implemented for this collection, <c>false</c> if individual adding</returns>
        public static bool SetRange<TItem>(this ICollection<TItem> collection, IEnumerable<TItem> items)
        {
            // Items are read before clearing, so a query over the same collection still sees its contents.
            var newItems = items.ToArray();
            collection.Clear();
            return collection.AddRange(newItems);
        }

        /// <summary>
        /// Removes items from a collection
        /// </summary>
        /// <typeparam name="TItem">The type of the t item.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="remove">The remove.</param>
        /// <returns>Number of removed items</returns>
        public static int Remove<TItem>(this ICollection<TItem> collection, Predicate<TItem> remove)
        {
            // Matches are gathered into an array before removing, so the collection is never
            // changed while being enumerated.
            var removedItems = collection.Where(t => remove(t)).ToArray();
            removedItems.ForEach(t => collection.Remove(t));
            // Counts matches; with duplicates, ICollection.Remove takes one equal item per call.
            return removedItems.Length;
        }

        /// <summary>
        /// Finds the most frequent gap between consecutive elements (in ascending order), each gap passed through
        /// <paramref name="denoise"/> first; on a tie the smaller gap wins, and with less than two elements the gap is default.
        /// </summary>
        public static TGap FindStatisticalGap<TElement, TGap>(this IEnumerable<TElement> elements, Func<TGap, TGap> denoise)
            where TElement : ISubtractionOperators<TElement, TElement, TGap>
        {
            var sorted = elements.OrderBy(e => e).ToArray();
            return sorted.Skip(1).Select((e, i) => denoise(e - sorted[i]))
                .GroupBy(g => g).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => g.Key).FirstOrDefault()!;
        }

        public static TimeSpan FindStatisticalGap(this IEnumerable<DateTimeOffset> elements,
            Func<TimeSpan, TimeSpan> denoise)
        {
            // Runs on tick counts so the long overload can be reused, with denoise converted to
            // and from TimeSpan at each call.
            var gap = elements.Select(t => t.Ticks).FindStatisticalGap<long, long>(t => denoise(TimeSpan.FromTicks(t)).Ticks);
            return TimeSpan.FromTicks(gap);
        }
    }
}
