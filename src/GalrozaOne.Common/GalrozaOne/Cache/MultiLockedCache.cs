/*
 * Wraps another ICache with striped locking: a key's hash picks one of maxThreads monitors, so
 * keys in different stripes proceed concurrently and keys sharing a stripe are serialized. Clear
 * takes every stripe at once. Count and Keys go straight to the backing cache without a stripe
 * lock, and light disposal disposes the backing cache.
 */
using GalrozaOne.Aspect;
using GalrozaOne.Threading.Lock;
using GalrozaOne.Utility;
using System.Linq;

namespace GalrozaOne.Cache;

/// <summary>
/// Cache using a lock per hashcode.
/// </summary>
/// <typeparam name="TKey">The type of the key.</typeparam>
/// <typeparam name="TValue">The type of the value.</typeparam>
[LightDispose]
public class MultiLockedCache<TKey, TValue> : ICache<TKey, TValue>, IAutoDisposable
{
    private readonly ICache<TKey, TValue> _backingCache;
    private readonly object[] _syncs;
    private readonly object _wholeSync = new object();

    public MultiLockedCache(ICache<TKey, TValue> backingCache, int maxThreads)
    {
        _backingCache = backingCache;
        _syncs = new object[maxThreads];
        for (int i = 0; i < maxThreads; i++)
            _syncs[i] = new object();
    }

    public bool CanGetKeys => _backingCache.CanGetKeys;

    public long Count => _backingCache.Count;

    public IEnumerable<TKey> Keys => _backingCache.Keys.Read();

    void IAutoDisposable.LightDispose(bool disposing)
    {
        _backingCache.Dispose();
    }

    private IDisposable Lock(TKey key)
    {
        // Casting to uint keeps the index non-negative for negative hash codes, e.g. hash -7 with
        // 4 stripes becomes 4294967289 % 4 = 1.
        var i = (uint)key.GetHashCode() % (uint)_syncs.Length;
        return MonitorLock.Enter(_syncs[i]);
    }

    private IDisposable Lock()
    {
        // _wholeSync keeps two whole-cache acquisitions from interleaving while each enters all
        // stripes in index order.
        lock (_wholeSync)
            return new MultiDisposable(_syncs.Select(MonitorLock.Enter).ToArray());
    }

    public bool ContainsKey(TKey key)
    {
        using (Lock(key))
            return _backingCache.ContainsKey(key);
    }

    public bool TryGet(TKey key, out TValue value)
    {
        using (Lock(key))
            return _backingCache.TryGet(key, out value);
    }

    public TValue Get(TKey key, Func<TKey, TValue> getValue)
    {
        // The stripe lock stays held while getValue runs, which blocks other keys in the same
        // stripe.
        using (Lock(key))
            return _backingCache.Get(key, getValue);
    }

    public void Set(TKey key, TValue value)
    {
        using (Lock(key))
            _backingCache.Set(key, value);
    }

    public void Remove(TKey key)
    {
        using (Lock(key))
            _backingCache.Remove(key);
    }

    public void Clear()
    {
        using (Lock())
            _backingCache.Clear();
    }

    public void Dispose()
    {
        LightDispose.DisposeSurrogate(this);
    }
}
