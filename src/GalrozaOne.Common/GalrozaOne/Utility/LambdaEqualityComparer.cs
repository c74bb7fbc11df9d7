/*
 * Wraps two caller-supplied delegates as an IEqualityComparer, so sets and dictionaries can match
 * items by custom logic; Equals and GetHashCode forward straight to them.
 */
using System;
using System.Collections.Generic;

namespace GalrozaOne.Utility
{
    public class LambdaEqualityComparer<TItem> : IEqualityComparer<TItem>
    {
        private readonly Func<TItem, TItem, bool> equalityComparer;
        private readonly Func<TItem, int> hasher;

        /// <summary>
        /// Private, so instances come only from Create; items the first delegate calls equal must
        /// get equal hashes from the second, or hashed lookups miss them.
        /// </summary>
        private LambdaEqualityComparer(Func<TItem, TItem, bool> equalityComparer, Func<TItem, int> hasher)
        {
            this.equalityComparer = equalityComparer;
            this.hasher = hasher;
        }

        public bool Equals(TItem x, TItem y)
        {
            return equalityComparer(x, y);
        }

        public int GetHashCode(TItem obj)
        {
            return hasher(obj);
        }

        public static LambdaEqualityComparer<TItem> Create(Func<TItem, TItem, bool> equalityComparer, Func<TItem, int> hasher)
            => new(equalityComparer, hasher);
    }
}
