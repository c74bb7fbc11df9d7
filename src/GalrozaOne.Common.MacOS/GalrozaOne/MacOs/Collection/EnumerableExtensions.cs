using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.MacOs.Collection
{
    /// <summary>
    /// Helpers for flat sequences that alternate two roles, such as key/value lists.
    /// </summary>
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Enumerates into couple-tuples.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        public static IEnumerable<(TItem Item1, TItem Item2)> EnumeratePairs<TItem>(this IEnumerable<TItem> items)
        {
            var chunks = items.Chunk(2);
            // The input must have an even count. A trailing single item makes ElementAt(1) throw
            // ArgumentOutOfRangeException.
            foreach (var chunk in chunks)
                yield return (chunk.ElementAt(0), chunk.ElementAt(1));
        }

        /// <summary>
        /// Enumerates the odd items.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        public static IEnumerable<TItem> EnumerateOdds<TItem>(this IEnumerable<TItem> items)
        {
            // Positions count from zero, so "odds" are the 2nd, 4th and later items: [a,b,c,d]
            // gives b, d.
            var i = 0;
            foreach (var item in items)
                if (i++ % 2 == 1)
                    yield return item;
        }
        
        /// <summary>
        /// Enumerates the even items.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        public static IEnumerable<TItem> EnumerateEvens<TItem>(this IEnumerable<TItem> items)
        {
            // Positions count from zero, so "evens" are the 1st, 3rd and later items: [a,b,c,d]
            // gives a, c.
            var i = 0;
            foreach (var item in items)
                if (i++ % 2 == 0)
                    yield return item;
        }
    }
}
