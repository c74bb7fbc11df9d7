using System;
using System.Collections.Generic;

namespace GalrozaOne.Utility
{
    public static partial class CollectionExtensions
    {
        /// <summary>
        /// Removes all the items that match the predicate.
        /// </summary>
        /// <returns>The number of items removed.</returns>
        public static int RemoveAll<TItem>(this IList<TItem> list, Predicate<TItem> match)
        {
            if (list is List<TItem> concreteList)
                return concreteList.RemoveAll(match);
            var removed = 0;
            for (var index = list.Count - 1; index >= 0; index--)
            {
                if (!match(list[index]))
                    continue;
                list.RemoveAt(index);
                removed++;
            }
            return removed;
        }
    }
}
