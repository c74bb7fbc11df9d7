using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Http.Cache;

/// <summary>
/// Simple cache class; TTL based, thread safe
/// </summary>
internal sealed class ExpiringCache<T> : ICache<T>, IDisposable
    where T:class
{
    /// <summary>
    /// Value time to live
    /// </summary>
    private readonly TimeSpan _timeToLive;

    /// <summary>
    /// Time of the last full sweep; starts at DateTime.MinValue, so the first read or write always
    /// sweeps.
    /// </summary>
    private DateTime _lastCleanUp;

    /// <summary>
    /// Value cache (value + TTL)
    /// </summary>
    private readonly object _vcacheLock = new object();
    private readonly IDictionary<string,CacheEntry> _vcache = new Dictionary<string, CacheEntry>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ExpiringCache{T}" /> class.
    /// </summary>
    public ExpiringCache(TimeSpan timeToLive)
    {
        _timeToLive = timeToLive;
    }

    public int Count
    {
        get
        {
            lock (_vcacheLock)
                return _vcache.Count;
        }
    }

    public T this[string key]
    {
        get
        {
            CleanUpOld();
            lock (_vcacheLock)
            {
                // A missing key and an expired key both give null, and T is a class, so a stored
                // null cannot be told apart from absence.
                if (!_vcache.TryGetValue(key, out var ttlValue))
                    return null;
                var utcNow = DateTime.UtcNow;
                // Expiry is checked again here because the periodic sweep may not have run since
                // the entry lapsed.
                if (ttlValue.HasExpired(utcNow))
                {
                    _vcache.Remove(key);
                    return null;
                }
                // Sliding expiry: each successful read pushes expiration to now plus TTL. An entry
                // read every minute under a 5 minute TTL never expires.
                ttlValue.Touch(_timeToLive, utcNow);
                return ttlValue.Value;
            }
        }
        set
        {
            CleanUpOld();
            // Setting replaces any existing entry and restarts its lifetime from now.
            lock (_vcacheLock)
                _vcache[key] = new CacheEntry(value, _timeToLive);
        }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected void ReleaseResources(bool disposing)
    {
    }

    public void Remove(string key)
    {
        lock (_vcacheLock)
            _vcache.Remove(key);
    }

    /// <summary>
    /// Cleans up old values from caches
    /// </summary>
    private void CleanUpOld()
    {
        var utcNow = DateTime.UtcNow;
        // Sweeps at most once per time-to-live. With a 5 minute TTL, calls at 10:00 and 10:03
        // sweep only once. The check runs outside the lock, so two threads may both sweep, which
        // only repeats work.
        if (utcNow - _lastCleanUp < _timeToLive)
            return;
        _lastCleanUp = utcNow;
        lock (_vcacheLock)
            CleanUpOld(_vcache, utcNow);
    }

    /// <summary>
    /// Cleans up old values from caches
    /// </summary>
    private static void CleanUpOld(IDictionary<string, CacheEntry> cache, DateTime utcNow)
    {
        // Keys are copied to an array first, because removing from a Dictionary while enumerating
        // it would throw.
        EnumerableExtensions.ForEachItem(cache.Where(_ => _.Value.HasExpired(utcNow)).Select(_ => _.Key).ToArray(),
            _ => cache.Remove(_));
    }

    /// <summary>
    /// Cache item
    /// </summary>
    private sealed class CacheEntry
    {
        /// <summary>
        /// Value
        /// </summary>
        public readonly T Value;
        /// <summary>
        /// Expiration (expected to be UTC)
        /// </summary>
        private DateTime _expiration;

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheEntry" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="timeToLive">The time to live.</param>
        /// <param name="now">The now.</param>
        public CacheEntry(T value, TimeSpan timeToLive, DateTime? now = null)
        {
            Touch(timeToLive, now);
            Value = value;
        }

        /// <summary>
        /// Indicates if item is to be deleted
        /// </summary>
        /// <param name="now">The now.</param>
        /// <returns></returns>
        public bool HasExpired(DateTime? now)
        {
            var valueNow = now ?? DateTime.UtcNow;
            // An entry expires exactly at its expiration instant, so a zero TTL makes entries
            // expire as soon as they are stored.
            return _expiration <= valueNow;
        }

        /// <summary>
        /// Sets the expiration.
        /// </summary>
        /// <param name="timeToLive">The time to live.</param>
        /// <param name="now">The now.</param>
        public void Touch(TimeSpan timeToLive, DateTime? now)
        {
            var valueNow = now ?? DateTime.UtcNow;
            _expiration = valueNow + timeToLive;
        }
    }
}
