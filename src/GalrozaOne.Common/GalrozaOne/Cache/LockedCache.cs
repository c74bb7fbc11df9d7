/*
 * Wraps another ICache so that each operation except CanGetKeys and Dispose runs under one monitor
 * taken on the backing cache instance, which serializes all callers of this wrapper.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.Cache;

public class LockedCache<TKey, TValue> : ICache<TKey, TValue>
{
    /// <summary>
    /// Doubles as the lock object, so code elsewhere that locks this same instance contends with
    /// the wrapper.
    /// </summary>
    private readonly ICache<TKey, TValue> _backingCache;

    public LockedCache(ICache<TKey, TValue> backingCache)
    {
        _backingCache = backingCache;
    }

    public bool CanGetKeys => _backingCache.CanGetKeys;

    public long Count
    {
        get { lock (_backingCache) return _backingCache.Count; }
    }

    public IEnumerable<TKey> Keys
    {
        get { lock (_backingCache) return _backingCache.Keys.Read(); }
    }

    public void Dispose()
    {
        _backingCache.Dispose();
    }

    public bool ContainsKey(TKey key)
    {
        lock (_backingCache) return _backingCache.ContainsKey(key);
    }

    public bool TryGet(TKey key, out TValue value)
    {
        lock (_backingCache) return _backingCache.TryGet(key, out value);
    }

    public TValue Get(TKey key, Func<TKey, TValue> getValue)
    {
        // The lock stays held while getValue runs, so a slow factory blocks every other call
        // through this wrapper.
        lock (_backingCache) return _backingCache.Get(key, getValue);
    }

    public void Set(TKey key, TValue value)
    {
        lock (_backingCache) _backingCache.Set(key, value);
    }

    public void Remove(TKey key)
    {
        lock (_backingCache) _backingCache.Remove(key);
    }

    public void Clear()
    {
        lock (_backingCache) _backingCache.Clear();
    }
}
