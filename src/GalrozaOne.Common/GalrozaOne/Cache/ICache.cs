namespace GalrozaOne.Cache;

/// <summary>
/// A cache
/// </summary>
/// <typeparam name="TKey">Type of keys</typeparam>
/// <typeparam name="TValue">Type of values</typeparam>
public interface ICache<TKey, TValue> : IDisposable
{
    bool CanGetKeys { get; }
    long Count { get; }
    IEnumerable<TKey> Keys { get; }

    bool ContainsKey(TKey key);

    bool TryGet(TKey key, out TValue value);
    TValue Get(TKey key, Func<TKey, TValue> getValue);

    void Set(TKey key, TValue value);

    void Remove(TKey key);

    void Clear();
}

/// <summary>
/// An expiring entry
/// </summary>
public interface IExpiringCacheEntry
{
    /// <summary>
    /// Nullable: an entry may give no answer instead of expired or not.
    /// </summary>
    bool? HasExpired { get; }
}
