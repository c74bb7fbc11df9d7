namespace GalrozaOne.Cache;

public static class CacheExtensions
{
    /// <summary>
    /// Gets the value associated with the specified key.
    /// </summary>
    /// <typeparam name="TKey">The type of the cache key.</typeparam>
    /// <typeparam name="TValue">The type of the cache value.</typeparam>
    /// <param name="cache">The cache.</param>
    /// <param name="key">The key of the value to get.</param>
    /// <returns>The value get from the cache.</returns>
    /// <exception cref="KeyNotFoundException"></exception>
    /// <seealso cref="ContainsKey{TKey,TValue}"/>
    public static TValue Get<TKey, TValue>(this ICache<TKey, TValue> cache, TKey key) =>
        !cache.TryGet(key, out var value) ? throw new KeyNotFoundException($"{key}") : value;

    /// <summary>
    /// Not atomic: concurrent callers for the same missing key may each call getValue and overwrite
    /// each other.
    /// </summary>
    public static async Task<TValue> Get<TKey, TValue>(this ICache<TKey, TValue> cache, TKey key, Func<TKey, Task<TValue>> getValue)
    {
        if (!cache.TryGet(key, out var value))
        {
            // The value is stored only if getValue completes. If it throws, the cache is
            // unchanged.
            cache.Set(key, value = await getValue(key));
        }
        return value;
    }

    /// <summary>
    /// Same check-then-set pattern as Get, without await. Races are possible in the same way.
    /// </summary>
    internal static TValue GetOrAdd<TKey, TValue>(this ICache<TKey, TValue> cache, TKey key, Func<TKey, TValue> getValue)
    {
        if (!cache.TryGet(key, out var value))
        {
            cache.Set(key, value = getValue(key));
        }
        return value;
    }

    /// <summary>
    /// Gets a value indicating whether the specified key is in cache.
    /// </summary>
    /// <typeparam name="TKey">The type of the cache key.</typeparam>
    /// <typeparam name="TValue">The type of the cache value.</typeparam>
    /// <param name="cache">The cache.</param>
    /// <param name="key">The key of the value to get.</param>
    /// <seealso cref="Get{TKey,TValue}"/>
    public static bool ContainsKey<TKey, TValue>(this ICache<TKey, TValue> cache, TKey key) => cache.TryGet(key, out _);
}
