/*
 * Compares read-only memory blocks by their element contents rather than by which buffer they
 * view, so equal sequences match and hash alike, for example as dictionary keys.
 */
using System;
using System.Collections.Generic;

namespace GalrozaOne.Utility
{
    public class MemoryEqualityComparer<TItem> : IEqualityComparer<ReadOnlyMemory<TItem>>
    {
        private static MemoryEqualityComparer<TItem>? _default = null;
        public static MemoryEqualityComparer<TItem> Default
        {
            get
            {
                var comparer = _default;
                if (comparer == null)
                {
                    comparer = new MemoryEqualityComparer<TItem>();
                    _default = comparer;
                }
                return comparer;
            }
        }

        public bool Equals(ReadOnlyMemory<TItem> x, ReadOnlyMemory<TItem> y)
        {
            // Lengths must match and each element pair must be equal, so slices of different
            // arrays with the same items count as equal.
            return x.Span.SequenceEqual(y.Span);
        }

        public int GetHashCode(ReadOnlyMemory<TItem> obj)
        {
            // An empty block hashes to zero.
            int hash = 0;
            var span = obj.Span;
            for (var i = 0; i < span.Length; i++)
            {
                var item = span[i];
                hash = hash.RotateLeft(1) ^ item.GetHashCode();
            }
            return hash;
        }
    }
}
