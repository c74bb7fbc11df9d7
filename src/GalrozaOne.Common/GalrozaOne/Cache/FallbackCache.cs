namespace GalrozaOne.Cache
{
    using System;
    using System.Collections.Generic;
    using GalrozaOne.Aspect;

    /// <summary>
    /// When not "hit" on first level, looks at second level
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    [LightDispose]
    public class FallbackCache<TKey, TValue> : ICache<TKey, TValue>, IAutoDisposable
    {
        private readonly ICache<TKey, TValue> _level1;
        private readonly ICache<TKey, TValue> _level2;
        private readonly Action<TKey, TValue>? _onPromotedFromLevel2;

        /// <summary>
        /// Initializes a new instance of the <see cref="FallbackCache{TKey,TValue}" /> class.
        /// </summary>
        /// <param name="level1">The level1.</param>
        /// <param name="level2">The level2.</param>
        /// <param name="onPromotedFromLevel2">Called to promote</param>
        public FallbackCache(ICache<TKey, TValue> level1, ICache<TKey, TValue> level2, Action<TKey, TValue>? onPromotedFromLevel2 = null)
        {
            _level1 = level1;
            _level2 = level2;
            _onPromotedFromLevel2 = onPromotedFromLevel2;
        }

        /// <summary>
        /// Determines whether this instance can get keys.
        /// </summary>
        /// <returns><see langword="true" /> if this instance can get keys; otherwise, <see langword="false" />.</returns>
        public bool CanGetKeys => _level2.CanGetKeys;

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public long Count => _level2.Count;

        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <value>
        /// The keys.
        /// </value>
        public IEnumerable<TKey> Keys => _level2.Keys;

        /// <summary>
        /// Disposes this cache and inner ones.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        public void LightDispose(bool disposing)
        {
            // Level2 is disposed before level1, the reverse of the order used for reads.
            _level2.Dispose();
            _level1.Dispose();
        }

        /// <summary>
        /// Determines whether the cache contains the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><see langword="true" /> if the cache contains the specified key; otherwise, <see langword="false" />.</returns>
        public bool ContainsKey(TKey key)
        {
            // Level1 is checked first as the cheaper lookup; a miss falls through to level2
            // without promoting the key.
            if (_level1.ContainsKey(key))
                return true;
            return _level2.ContainsKey(key);
        }

        /// <summary>
        /// Tries to get the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// <see langword="true" /> if value found; otherwise <see langword="false" />.
        /// </returns>
        public TValue Get(TKey key, Func<TKey, TValue> getValue) => this.GetOrAdd(key, getValue);

        public void Dispose() => global::GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);

        public bool TryGet(TKey key, out TValue value)
        {
            if (_level1.TryGet(key, out value))
                return true;
            if (!_level2.TryGet(key, out value))
                return false;
            // The callback runs before level1 is written, so it sees the value before it becomes
            // visible through level1.
            _onPromotedFromLevel2?.Invoke(key, value);
            // A value found in level2 is copied into level1 so the next lookup hits the first
            // level.
            _level1.Set(key, value);
            return true;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Set(TKey key, TValue value)
        {
            // Level1 is written first; if level2's Set throws, level1 keeps a value that level2
            // does not have.
            _level1.Set(key, value);
            _level2.Set(key, value);
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(TKey key)
        {
            // Both levels are always touched, so a key left only in level2 cannot be promoted back
            // into level1 afterwards.
            _level1.Remove(key);
            _level2.Remove(key);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            _level1.Clear();
            _level2.Clear();
        }
    }
}
