/*
 * Keeps entries in a dictionary of value holders, optionally bounded by a capacity and aged by a
 * fixed or sliding expiration. When a capacity is set, each entry gets an increasing serial in a
 * sorted list, so index 0 is the least recently added or touched entry, and Set trims
 * over-capacity entries from that end. Expiry is checked lazily on reads and in bulk by Cleanup.
 * Every removal goes through Remove, which can raise CacheValueExpired and then disposes the key
 * and value unless a handler set Handled.
 */
using System.Collections.Immutable;
using GalrozaOne.Aspect;

namespace GalrozaOne.Cache;

public class MemoryCacheEventArgs<TKey, TValue> : EventArgs
{
    private MemoryCacheValueHolder<TKey, TValue> _value;
    private bool _handled;

    public MemoryCacheEventArgs(MemoryCacheValueHolder<TKey, TValue> value)
    {
        Value = value;
    }

    public MemoryCacheValueHolder<TKey, TValue> Value { get => _value; set => _value = value; }
    public bool Handled { get => _handled; set => _handled = value; }
}

[LightDispose]
public class MemoryCache<TKey, TValue> : ICache<TKey, TValue>, ICleanable, IAutoDisposable
{
    private readonly bool _dispose;
    private readonly IEqualityComparer<TKey> _keyComparer;
    private int _capacity;
    private readonly TimeSpan? _expiration;
    private readonly bool _slidingExpiration;
    public readonly Func<DateTime> Now = () => Time.Now.DateTimeUtc;
    private IDictionary<TKey, MemoryCacheValueHolder<TKey, TValue>> _cache;
    private readonly object _sync;
    /// <summary>
    /// Recently used values (null if capacity is 0)
    /// </summary>
    private SortedList<long, TKey> _ru;
    /// <summary>
    /// Serial of recently used
    /// </summary>
    private long _ruSerial;

    public MemoryCache(TimeSpan? expiration, bool slidingExpiration, int capacity = 0, bool dispose = true, IEqualityComparer<TKey> keyComparer = null)
    {
        _sync = new();
        _dispose = dispose;
        _keyComparer = keyComparer;
        _cache = new Dictionary<TKey, MemoryCacheValueHolder<TKey, TValue>>(_keyComparer);
        _expiration = expiration;
        _slidingExpiration = slidingExpiration;
        // With capacity 0 the setter returns early because _capacity is already 0, leaving _ru
        // null and the cache unbounded; any other value builds a presized dictionary and serial
        // list.
        Capacity = capacity;
        if (UseExpiration)
            CacheRegistry.Register(this);
    }

    public MemoryCache()
        : this(null, false)
    {
    }

    public MemoryCache(TimeSpan? expiration)
        : this(expiration, false)
    {
    }

    public MemoryCache(int capacity, bool dispose = true, IEqualityComparer<TKey> keyComparer = null)
        : this(null, false, capacity, dispose, keyComparer)
    {
    }

    public MemoryCache(bool dispose, IEqualityComparer<TKey> keyComparer = null)
        : this(null, false, 0, dispose, keyComparer)
    {
    }

    public bool CanGetKeys => true;

    public long Count
    {
        get { lock (_sync) return _cache.Count; }
    }

    public int Capacity
    {
        get => _capacity;
        set
        {
            lock (_sync)
            {
                if (_capacity == value) return;
                // Changing capacity rebuilds both collections, so it is refused once any entry
                // exists.
                if (_cache.Count != 0)
                    throw new NotSupportedException();
                _capacity = value;
                _cache = new Dictionary<TKey, MemoryCacheValueHolder<TKey, TValue>>(_capacity, _keyComparer);
                _ru = new(_capacity);
            }
        }
    }

    public IEnumerable<TKey> Keys
    {
        get => GetKeys();
    }

    private IEnumerable<TKey> GetKeys()
    {
        lock (_sync)
            return _cache.Keys.ToImmutableArray();
    }

    public IEnumerable<TValue> Values
    {
        get => GetValues();
    }

    private IEnumerable<TValue> GetValues()
    {
        lock (_sync)
        {
            var values = _cache.Values;
            return values.Select(a => a.Value).ToArray();
        }
    }

    public TimeSpan? Expiration => _expiration;
    public bool SlidingExpiration => _slidingExpiration;

    protected bool UseRU => _ru != null;
    protected bool UseExpiration => Expiration.HasValue;

    public event EventHandler<MemoryCacheEventArgs<TKey, TValue>> CacheValueExpired;

    #region ICache<> members

    public bool ContainsKey(TKey key)
    {
        // Goes through TryGet, so an expired entry is removed with the expiry event, and with
        // sliding expiration a hit refreshes the entry.
        return TryGet(key, out var _);
    }

    public TValue Get(TKey key, Func<TKey, TValue> getValue) => this.GetOrAdd(key, getValue);

    public bool TryGet(TKey key, out TValue value)
    {
        lock (_sync)
            if (_cache.TryGetValue(key, out var valueHolder))
            {
                if (!HasExpired(valueHolder))
                {
                    // With a 10-minute expiration, an entry added at 12:00 and read at 12:05 now
                    // expires at 12:15 and moves to the newest end of the serial list.
                    if (SlidingExpiration)
                        Touch(valueHolder);
                    value = valueHolder.Value;
                    return true;
                }
                else
                    Remove(valueHolder, true);
            }
        value = default;
        return false;
    }

    public void Set(TKey key, TValue value)
    {
        lock (_sync)
        {
            // A replaced entry raises no expiry event, and if dispose is enabled its key and value
            // are disposed before the new holder is stored.
            if (_cache.TryGetValue(key, out var existingValueHolder))
                Remove(existingValueHolder, false);
            var valueHolder = new MemoryCacheValueHolder<TKey, TValue>
            {
                Value = value,
                Key = key,
            };
            Add(valueHolder);
            // With capacity 2, setting A, B and C gives serials 1, 2 and 3 and a count of 3, so A
            // is purged unless its value is an IExpiringCacheEntry that reports not expired.
            CheckOverflow();
        }
    }

    protected virtual void CheckOverflow()
    {
        lock (_sync)
            if (UseRU)
                while (_cache.Count > Capacity)
                    if (!PurgeLru())
                        break;
    }

    public void Remove(TKey key)
    {
        lock (_sync)
            if (_cache.TryGetValue(key, out var value))
                Remove(value, false);
    }

    public void Clear()
    {
        lock (_sync)
        {
            foreach (var kv in _cache)
                DisposeValue(kv.Value);
            _cache.Clear();
            if (UseRU)
                _ru.Clear();
        }
    }

    #endregion

    protected virtual bool PurgeLru()
    {
        lock (_sync)
        {
            for (var i = 0; i < _ru.Count; i++)
            {
                var key = _ru[_ru.Keys[i]];
                var valueHolder = _cache[key];
                // For values that are not an IExpiringCacheEntry the result is null, and null !=
                // false is true, so such values are always evictable; only an IExpiringCacheEntry
                // reporting not expired is skipped, and eviction is reported as an expiry.
                if ((valueHolder.Value as IExpiringCacheEntry)?.HasExpired != false)
                {
                    Remove(valueHolder, true);
                    return true;
                }
            }
        }
        return false;
    }

    protected virtual void Add(MemoryCacheValueHolder<TKey, TValue> valueHolder)
    {
        lock (_sync)
        {
            if (UseRU)
                _ru[valueHolder.Serial = ++_ruSerial] = valueHolder.Key;
            if (UseExpiration)
                valueHolder.ExpirationTime = Now() + Expiration.Value;
            _cache[valueHolder.Key] = valueHolder;
        }
    }

    protected virtual bool HasExpired(MemoryCacheValueHolder<TKey, TValue> valueHolder)
    {
        lock (_sync)
            if ((valueHolder.Value as IExpiringCacheEntry)?.HasExpired is { } hasExpired)
                return hasExpired;
            else if (!UseExpiration)
                return false;
            else
                return Now() >= valueHolder.ExpirationTime;
    }

    protected virtual void Remove(MemoryCacheValueHolder<TKey, TValue> valueHolder, bool fromExpiry)
    {
        lock (_sync)
        {
            var eventArgs = new MemoryCacheEventArgs<TKey, TValue>(valueHolder);
            // Handlers run under the cache lock, before the entry leaves the dictionary.
            if (fromExpiry)
                CacheValueExpired?.Invoke(this, eventArgs);
            RemoveValuesOnly(valueHolder);
            // Setting Handled keeps the key and value undisposed, but the entry is still removed.
            if (!eventArgs.Handled) DisposeValue(valueHolder);
        }
    }

    private void RemoveValuesOnly(MemoryCacheValueHolder<TKey, TValue> valueHolder)
    {
        if (UseRU)
            _ru.Remove(valueHolder.Serial);
        _cache.Remove(valueHolder.Key);
    }

    private void DisposeValue(MemoryCacheValueHolder<TKey, TValue> valueHolder)
    {
        if (!_dispose)
            return;
        DisposeItem(valueHolder.Key);
        DisposeItem(valueHolder.Value);
    }

    private static void DisposeItem<T>(T item)
    {
        ICacheDisposable cacheDisposable;
        IDisposable disposable;

        // ICacheDisposable takes precedence, so an item implementing both interfaces gets
        // DisposeCache and not Dispose.
        if ((cacheDisposable = item as ICacheDisposable) != null)
            cacheDisposable.DisposeCache();
        else if ((disposable = item as IDisposable) != null)
            disposable.Dispose();
    }

    protected virtual void Touch(MemoryCacheValueHolder<TKey, TValue> valueHolder)
    {
        lock (_sync)
        {
            // Re-adding gives the holder a new serial and, when expiration is on, a new expiration
            // time, without disposal or events.
            RemoveValuesOnly(valueHolder);
            Add(valueHolder);
        }
    }

    public void LightDispose(bool disposing)
    {
        Clear();
    }

    public void Cleanup()
    {
        lock (_sync)
            if (UseRU)
                while (true)
                {
                    if (_ru.Count == 0)
                        break;
                    var firstValueHolder = _cache[_ru[_ru.Keys[0]]];
                    if (!HasExpired(firstValueHolder))
                        break;
                    Remove(firstValueHolder, true);
                }
            else
            {
                // ToArray snapshots the values because Remove changes the dictionary during the
                // loop.
                foreach (var valueHolder in _cache.Values.ToArray())
                    if (HasExpired(valueHolder))
                        Remove(valueHolder, true);
            }
    }

    public void Dispose()
    {
        Aspect.LightDispose.DisposeSurrogate(this);
    }
}
