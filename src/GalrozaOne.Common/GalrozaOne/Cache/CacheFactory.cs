namespace GalrozaOne.Cache
{
    using System;

    /// <summary>
    /// Cache factory - allows to easily build cache stacks
    /// </summary>
    public static class CacheFactory
    {
        /// <summary>
        /// Creates a cache that stores items in memory.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="expiration">The expiration.</param>
        /// <param name="slidingExpiration">if set to <c>true</c> [sliding expiration].</param>
        /// <param name="capacity">The capacity.</param>
        /// <returns></returns>
        public static ICache<TKey, TValue> CreateLockedMemoryCache<TKey, TValue>(TimeSpan? expiration = null, bool slidingExpiration = false, int capacity = 0)
        {
            // The memory cache is wrapped in a single lock, so every call on the returned cache is
            // serialized; the capacity of 0 and null expiration are passed through unchanged to
            // the memory cache.
            return new LockedCache<TKey, TValue>(new MemoryCache<TKey, TValue>(expiration, slidingExpiration, capacity));
        }

        /// <summary>
        /// If not hit on lever 1, tries (and updates) level2
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="level1">The level1.</param>
        /// <param name="level2">The level2.</param>
        /// <param name="onPromotedFromLevel2">The on promoted from level2.</param>
        /// <returns></returns>
        public static ICache<TKey, TValue> AsLevel1To<TKey, TValue>(this ICache<TKey, TValue> level1, ICache<TKey, TValue> level2, Action<TKey, TValue>? onPromotedFromLevel2 = null)
        {
            // Reads go to level1 first and promote level2 hits into level1; writes, removes and
            // clears go to both levels, so level2 is the complete store and level1 is only a
            // subset of it.
            return new FallbackCache<TKey, TValue>(level1, level2, onPromotedFromLevel2);
        }

        /// <summary>
        /// Locks the cache
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="nonThreadSafeCache">The non thread safe cache.</param>
        /// <returns></returns>
        public static ICache<TKey, TValue> AsThreadSafe<TKey, TValue>(this ICache<TKey, TValue> nonThreadSafeCache)
        {
            // This overload uses a single lock around the whole inner cache, so a slow call such
            // as a Get factory holds up every other caller.
            return new LockedCache<TKey, TValue>(nonThreadSafeCache);
        }

        /// <summary>
        /// Creates a thread-safe cache, with a proper inner lock-avoiding scheme based on <see cref="NamedLock" /> and the specified cache for actual store.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="nonThreadSafeCache">The non thread safe cache.</param>
        /// <param name="maxThreads">The max threads.</param>
        /// <returns></returns>
        public static ICache<TKey, TValue> AsThreadSafe<TKey, TValue>(this ICache<TKey, TValue> nonThreadSafeCache, int maxThreads)
        {
            // The maxThreads parameter is what distinguishes this overload from the single-lock
            // one; it is passed to the multi-locked wrapper along with the inner cache.
            return new MultiLockedCache<TKey, TValue>(nonThreadSafeCache, maxThreads);
        }

        /// <summary>
        /// Creates a cache which maintains another cache(optional) and custom expiration delegates: the cache only succeeds if not expired (key or value delegates return <see langword="true"/>) and <em>actually</em> deletes cache item if expired.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="cache">[Optional] inner cache</param>
        /// <param name="hasKeyExpired">Decides whether the key has expired.</param>
        /// <param name="hasValueExpired">Decides whether the value has expired.</param>
        /// <returns></returns>
        public static ICache<TKey, TValue> WithCustomExpiry<TKey, TValue>(this ICache<TKey, TValue> cache, CustomExpiryCache<TKey, TValue>.HasKeyExpiredDelegate? hasKeyExpired = null, CustomExpiryCache<TKey, TValue>.HasValueExpiredDelegate? hasValueExpired = null)
        {
            // Either delegate may be null, and a null delegate never expires anything; with both
            // null the wrapper behaves like the inner cache.
            return new CustomExpiryCache<TKey, TValue>(cache, hasKeyExpired, hasValueExpired);
        }
    }
}
