namespace GalrozaOne.Dbm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GalrozaOne.Utility;

    /// <summary>
    /// This DBM adds a memory layer, to access most recently used keys faster.
    /// </summary>
    public partial class MemoryCacheDbm : IDbm
    {
        private readonly Func<IDbm> _backingDbm;
        /// <summary>
        /// Opened lazily by GetBacking and set back to null on Dispose, so it can be opened again
        /// afterwards.
        /// </summary>
        private IDbm? _backing;
        private readonly int _cacheSize;
        private readonly IDictionary<ReadOnlyMemory<byte>, CacheEntry> _cache = new Dictionary<ReadOnlyMemory<byte>, CacheEntry>(MemoryEqualityComparer<byte>.Default);
        private long _lastUsed;
        /// <summary>
        /// Maps each entry's Sequence to its key; the smallest key is the least recently used
        /// entry.
        /// </summary>
        private readonly SortedList<long, ReadOnlyMemory<byte>> _lastUsedSorted = new SortedList<long, ReadOnlyMemory<byte>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryCacheDbm"/> class.
        /// </summary>
        /// <param name="backingDbmCtor">The backing DBM constructor.</param>
        /// <param name="cacheSize">Size of the cache.</param>
        public MemoryCacheDbm(Func<IDbm> backingDbmCtor, int cacheSize)
        {
            _backingDbm = backingDbmCtor;
            _cacheSize = cacheSize;
        }

        /// <summary>
        /// Gets the backing database manager (and opens it if needed).
        /// </summary>
        /// <returns></returns>
        private IDbm GetBacking()
        {
            var backingDbm = _backingDbm;
            return _backing ?? (_backing = backingDbm());
        }

        /// <summary>
        /// Determines whether this instance is cached.
        /// </summary>
        /// <returns></returns>
        private bool IsCached()
        {
            // With a size of zero or less nothing is kept beyond the current operation, and reads
            // skip the backing store.
            return _cacheSize > 0 && _backingDbm != null;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        void IDisposable.Dispose()
        {
            Flush();
            if (_backing != null)
            {
                _backing.Dispose();
                _backing = null;
            }
        }

        /// <summary>
        /// Gets the maximum length of the key.
        /// </summary>
        /// <value>
        /// The maximum length of the key.
        /// </value>
        int? IDbm.MaximumKeyLength => GetBacking().MaximumKeyLength;

        private void Reclaim()
        {
            // Evicts at most one entry per call, which is enough because each insert adds at most
            // one.
            if (!IsCached() || _cache.Count <= _cacheSize)
                return;
            var oldestLastUsed = _lastUsedSorted.Keys[0];
            var oldestKeyToAge = _lastUsedSorted[oldestLastUsed];
            // Get removes the entry from both maps; only entries changed in memory are written
            // back.
            var oldestKeyData = Get(oldestKeyToAge);
            if (!oldestKeyData!.FromBacking)
                GetBacking().Set(oldestKeyToAge.Span, oldestKeyData.Value.Span);
        }

        /// <summary>
        /// Sets the specified key with its associated data.
        /// </summary>
        /// <param name="key">The key to set.</param>
        /// <param name="data">The data.</param>
        void IDbm.Set(ReadOnlySpan<byte> key, ReadOnlySpan<byte> data)
        {
            var keyMemory = new ReadOnlyMemory<byte>(key.ToArray());
            // Drops any older entry for the key so its Sequence does not linger in the sorted
            // list.
            Get(keyMemory);
            var internalData = new CacheEntry(data, false);
            InsertCache(keyMemory, internalData);
            Reclaim();
        }

        /// <summary>
        /// Gets the internal data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>Internal data (throw away cache entry) if any</returns>
        private CacheEntry? Get(ReadOnlyMemory<byte> key)
        {
            if (!_cache.TryGetValue(key, out var result))
                return null;
            _cache.Remove(key);
            _lastUsedSorted.Remove(result.Sequence);
            return result;
        }

        /// <summary>
        /// Sets the data entry in cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        private void InsertCache(ReadOnlyMemory<byte> key, CacheEntry data)
        {
            // Sequence always grows, so each use moves the entry to the newest end; for example
            // three inserts get 1, 2, 3 and entry 1 is evicted first.
            var lastUsed = ++_lastUsed;
            data.Sequence = lastUsed;
            _lastUsedSorted[data.Sequence] = key;
            _cache[key] = data;
        }

        /// <summary>
        /// Tries to find data with specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        /// <returns>Whether value was found.</returns>
        bool IDbm.TryGet(ReadOnlySpan<byte> key, out ReadOnlyMemory<byte> data)
        {
            var keyMemory = new ReadOnlyMemory<byte>(key.ToArray());
            var internalData = Get(keyMemory);
            if (internalData != null)
            {
                // A hit is inserted again with a new Sequence, which keeps the order by last use.
                InsertCache(keyMemory, internalData);
                data = internalData.Value;
                return true;
            }
            if (IsCached() && GetBacking().TryGet(key, out data))
            {
                internalData = new CacheEntry(data.Span, true);
                InsertCache(keyMemory, internalData);
                Reclaim();
                return true;
            }
            data = default;
            return false;
        }

        /// <summary>
        /// Deletes the key with its associated data.
        /// </summary>
        /// <param name="key">The key.</param>
        void IDbm.Delete(ReadOnlySpan<byte> key)
        {
            var keyMemory = (ReadOnlyMemory<byte>)key.ToArray();
            var internalData = Get(keyMemory);
            // An entry set in memory may still have an older value in the backing store, so the
            // key is always deleted there too.
            GetBacking().Delete(key);
        }

        /// <summary>
        /// Enumerates all the data in this instance.
        /// </summary>
        /// <returns>
        /// Enumeration of all the data.
        /// </returns>
        IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> IDbm.Enumerate()
        {
            // Entries written back by Flush or eviction are no longer in the cache, but cached
            // entries also in the backing store are listed twice.
            var result = _cache.Select(i => (i.Key, i.Value.Value));
            if (_cacheSize != 0)
                result = result.Concat(GetBacking().Enumerate());
            return result;
        }

        /// <summary>
        /// Flushes data to disk.
        /// </summary>
        public void Flush()
        {
            if (!IsCached())
                return;
            // Entries read from the backing store are unchanged and are not written again.
            foreach (var entry in _cache)
            {
                if (entry.Value.FromBacking)
                    continue;
                GetBacking().Set(entry.Key.Span, entry.Value.Value.Span);
            }
            _cache.Clear();
            _lastUsedSorted.Clear();
        }

        /// <summary>
        /// Empties this DBM.
        /// </summary>
        public void Reset()
        {
            if (IsCached())
                GetBacking().Reset();
            // empty local data even if memory cache is disabled
            _cache.Clear();
            _lastUsedSorted.Clear();
        }
    }
}
