using System;
using System.Collections.Generic;

namespace GalrozaOne.MacOs.Collection
{
    /// <summary>
    /// Super-cache
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    internal class Cache<TKey, TValue>
    {
        /// <summary>
        /// Also serves as the lock object. It is private, so no outside code can take this lock.
        /// </summary>
        private readonly IDictionary<TKey, TValue> _dictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cache{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="comparer">The comparer.</param>
        public Cache(IEqualityComparer<TKey> comparer = null)
        {
            // A null comparer makes Dictionary use the default equality comparer for TKey.
            _dictionary = new Dictionary<TKey, TValue>(comparer);
        }

        /// <summary>
        /// Gets the value corresponding to the specified key.
        /// When not in cache, call the provider to get it.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="getValue">The value provider.</param>
        /// <returns>The cached value</returns>
        public TValue Get(TKey key, Func<TKey, TValue> getValue)
        {
            // The provider runs inside the lock, so one key is computed once. A slow provider
            // blocks lookups of every other key meanwhile.
            lock (_dictionary)
            {
                if (_dictionary.TryGetValue(key, out var v))
                    return v;
                // If the provider throws, nothing is stored and the next call retries.
                var result = getValue(key);
                return _dictionary[key] = result;
            }
        }
    }
}
