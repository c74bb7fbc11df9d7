using System;
using System.Collections.Generic;

namespace GalrozaOne.Cache;

/// <summary>
/// Cache which maintains another cache(optional) and custom expiration delegates: the cache only succeeds if not expired (key or value delegates return <see langword="true"/>) and <em>actually</em> deletes cache item if expired.
/// </summary>
/// <typeparam name="TKey">The type of the key.</typeparam>
/// <typeparam name="TValue">The type of the value.</typeparam>
public class CustomExpiryCache<TKey, TValue> : ICache<TKey, TValue>
{
    private readonly ICache<TKey, TValue> _innerCache;
    private readonly HasKeyExpiredDelegate? _hasKeyExpired;
    private readonly HasValueExpiredDelegate? _hasValueExpired;

    /// <summary>
    /// Decides wether a key has expired.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns><see langword="true" /> if key is expired; otherwise, <see langword="false" />.</returns>
    public delegate bool HasKeyExpiredDelegate(TKey key);

    /// <summary>
    /// Decides wether a value has expired.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns><see langword="true" /> if value is expired; otherwise, <see langword="false" />.</returns>
    public delegate bool HasValueExpiredDelegate(TValue value);

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomExpiryCache{TKey,TValue}" /> class.
    /// </summary>
    /// <param name="innerCache">The inner cache.</param>
    /// <param name="hasKeyExpired">Decides whether the key has expired.</param>
    /// <param name="hasValueExpired">Decides whether the value has expired.</param>
    public CustomExpiryCache(ICache<TKey, TValue> innerCache, HasKeyExpiredDelegate? hasKeyExpired, HasValueExpiredDelegate? hasValueExpired)
    {
        _innerCache = innerCache;
        _hasKeyExpired = hasKeyExpired;
        _hasValueExpired = hasValueExpired;
    }

    /// <summary>
    /// Determines whether this instance can get keys.
    /// </summary>
    /// <returns><see langword="true" /> if this instance can get keys; otherwise, <see langword="false" />.</returns>
    public bool CanGetKeys => _innerCache.CanGetKeys;

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public long Count => _innerCache.Count;

    /// <summary>
    /// Gets the keys.
    /// </summary>
    /// <value>
    /// The keys.
    /// </value>
    public IEnumerable<TKey> Keys
    {
        get
        {
            // This is a lazy iterator, so the delegates run while the caller enumerates; with a
            // value delegate, every key also costs one inner TryGet.
            foreach (var key in _innerCache.Keys)
                if (_hasKeyExpired != null && _hasKeyExpired(key))
                    continue;
                else if (_hasValueExpired != null && (!_innerCache.TryGet(key, out var value) || _hasValueExpired(value)))
                    continue;
                else
                    yield return key;
        }
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear() => _innerCache.Clear();

    /// <summary>
    /// Determines whether the cache contains the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns><see langword="true" /> if the specified key is not expired and found; otherwise, <see langword="false" />.</returns>
    public bool ContainsKey(TKey key) => TryGet(key, out _);

    /// <summary>
    /// Gets a value for the specified key.
    /// Creates it if necessary.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="getValue">The value creation function.</param>
    /// <returns>Found or created value</returns>
    public TValue Get(TKey key, Func<TKey, TValue> getValue)
    {
        // When the value is missing or expired, the factory runs and its result overwrites the
        // stale entry; this is not atomic, so two callers may both run getValue.
        if (TryGet(key, out var value))
            return value!;
        value = getValue(key);
        Set(key, value);
        return value;
    }

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    public void Remove(TKey key) => _innerCache.Remove(key);

    /// <summary>
    /// Sets the specified value in cache.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void Set(TKey key, TValue value) => _innerCache.Set(key, value);

    /// <summary>
    /// Tries to get a value for the specified key. Fails if not value or if key or value are expried.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <returns><see langword="true" /> if value is found; otherwise, <see langword="false" />.</returns>
    public bool TryGet(TKey key, out TValue? value)
    {
        if (!_innerCache.TryGet(key, out value))
            return false;
        // The && operators bind tighter than ||, so an entry is rejected when either delegate is
        // present and returns true; the value delegate is only called after the key delegate
        // passes.
        if (_hasKeyExpired != null && _hasKeyExpired(key) || _hasValueExpired != null && _hasValueExpired(value))
        {
            // An expired entry is removed from the inner cache.
            _innerCache.Remove(key);
            value = default;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Disposes this instance & its inner cache if any.
    /// </summary>
    public void Dispose() => _innerCache.Dispose();
}
