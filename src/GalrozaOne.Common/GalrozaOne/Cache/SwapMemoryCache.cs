using GalrozaOne.Aspect;
using GalrozaOne.Events;
using GalrozaOne.Utility;

namespace GalrozaOne.Cache;

/// <summary>
/// A <see cref="MemoryCache{TKey,TValue}"/> with a backup
/// </summary>
/// <typeparam name="TKey">The type of the key.</typeparam>
/// <typeparam name="TValue">The type of the value.</typeparam>
[LightDispose]
public class SwapMemoryCache<TKey, TValue> : ICache<TKey, TValue>, IDisposable, IAutoDisposable
{
    /// <summary>
    /// Level 1 holds live entries; expired entries move to level 2 rather than being lost.
    /// </summary>
    private readonly MemoryCache<TKey, TValue> memoryCache;
    private readonly ICache<TKey, TValue> externalCache;

    /// <summary>
    /// Initializes a new instance of the <see cref="SwapMemoryCache{TKey,TValue}"/> class.
    /// </summary>
    /// <param name="level1">The memory cache.</param>
    /// <param name="level2">The backup cache.</param>
    public SwapMemoryCache(MemoryCache<TKey, TValue> level1, ICache<TKey, TValue> level2)
    {
        memoryCache = level1;
        externalCache = level2;
        // This subscription is what swaps expired values out to the backup cache.
        memoryCache.CacheValueExpired += memoryCache_CacheValueExpired;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ICache{TKey,TValue}" /> can return its keys.
    /// If not, data may be expired, but stay in the cache, taking up resources.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can get keys; otherwise, <c>false</c>.
    /// </value>
    public bool CanGetKeys => externalCache.CanGetKeys && memoryCache.CanGetKeys;

    /// <summary>
    /// Gets the count of items in this cache.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public long Count => externalCache.Count + memoryCache.Count;

    /// <summary>
    /// Gets the keys.
    /// </summary>
    /// <value>
    /// The keys.
    /// </value>
    public IEnumerable<TKey> Keys => externalCache.Keys.Union(memoryCache.Keys);

    /// <summary>
    /// LightDisposes during Dispose()
    /// </summary>
    /// <param name="disposing">The disposing.</param>
    public void LightDispose(bool disposing)
    {
        // Both levels are owned and disposed with this cache.
        externalCache.Dispose();
        memoryCache.SafeDispose();
    }

    /// <summary>
    /// Determines whether this cache contains the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    public bool ContainsKey(TKey key) => memoryCache.ContainsKey(key) || externalCache.ContainsKey(key);

    /// <summary>
    /// Gets the value for the given key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public bool TryGet(TKey key, out TValue value)
    {
        // Memory is tried first; a hit in the backup promotes the entry back to memory and removes
        // it from the backup, so a key lives in only one level.
        if (memoryCache.TryGet(key, out value))
            return true;
        if (!externalCache.TryGet(key, out value))
            return false;
        memoryCache.Set(key, value);
        externalCache.Remove(key);
        return true;
    }

    /// <summary>
    /// Stores the specified key and value.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void Set(TKey key, TValue value)
    {
        // A copy swapped out earlier is dropped first, so the key stays in one level only.
        externalCache.Remove(key);
        memoryCache.Set(key, value);
    }

    public TValue Get(TKey key, Func<TKey, TValue> getValue) => this.GetOrAdd(key, getValue);

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    public void Remove(TKey key)
    {
        // Removal goes to whichever level holds the key, as a key is kept in one level only.
        if (memoryCache.Keys.Contains(key))
            memoryCache.Remove(key);
        else
            externalCache.Remove(key);
    }

    /// <summary>
    /// Empties the cache.
    /// </summary>
    public void Clear()
    {
        memoryCache.Clear();
        externalCache.Clear();
    }

    /// <summary>
    /// Expired memory entries are saved in the backup instead of being dropped.
    /// </summary>
    private void memoryCache_CacheValueExpired(object sender, MemoryCacheEventArgs<TKey, TValue> e) => externalCache.Set(e.Value.Key, e.Value.Value);

    public void Dispose() => global::GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
}
