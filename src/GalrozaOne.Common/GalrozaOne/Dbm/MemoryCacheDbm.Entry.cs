/*
 * Holds a copied cached value, flagged when it was read from the backing store so that flushing
 * skips writing it back.
 */
using System;

namespace GalrozaOne.Dbm
{
    public partial class MemoryCacheDbm
    {
        private sealed class CacheEntry
        {
            public readonly ReadOnlyMemory<byte> Value;
            public readonly bool FromBacking;
            /// <summary>
            /// Recency stamp set on each insert; it keys the sorted recency list.
            /// </summary>
            public long Sequence;

            public CacheEntry(ReadOnlySpan<byte> value, bool fromBacking)
            {
                Value = value.ToArray();
                FromBacking = fromBacking;
            }
        }
    }
}
