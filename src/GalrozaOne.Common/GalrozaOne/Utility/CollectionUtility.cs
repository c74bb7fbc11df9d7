using System.Collections.Generic;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Extension additions to collections
    /// </summary>
    public static class CollectionUtility
    {
        /// <summary>
        /// Determines if this collection is null or empty.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <returns></returns>
        public static bool IsNullOrEmpty<TItem>(this ICollection<TItem> collection)
        {
            // A null collection counts as empty, so callers need no separate null check.
            return collection is null || collection.Count == 0;
        }
    }
}
