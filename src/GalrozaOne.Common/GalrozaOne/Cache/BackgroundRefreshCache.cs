using GalrozaOne.Aspect;
using GalrozaOne.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.Threading;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GalrozaOne.Cache;

/// <summary>
/// A basic cache that will refresh objects that are automatically refreshed after a while.
/// </summary>
/// <remarks>
/// Only refresh is implemented, not automatic background loading
/// </remarks>
[LightDispose]
public class BackgroundRefreshCache<TKey, TValue> : IAutoDisposable, IDisposable, IAutoLoadCache<TKey, TValue>
    where TKey : notnull
{
    /// <summary>
    /// Called on the reload fiber. An exception leaves the item in the queue to be retried, not
    /// failed.
    /// </summary>
    private readonly Func<TKey, TValue?> _load;
    private readonly TimeSpan? _lifeTime;
    private readonly TimeSpan? _backgroundRefresh;
    /// <summary>
    /// Recursion is allowed because the refresh fiber enqueues while holding the read lock, and
    /// GetItem may upgrade inside an upgradable scope.
    /// </summary>
    private readonly ReaderWriterLockSlim _rwLock = new(LockRecursionPolicy.SupportsRecursion);
    private readonly Fiber _reloadFiber;
    private readonly Dictionary<TKey, Item> _items = new();
    /// <summary>
    /// Items waiting for the reload fiber. The same item can appear twice if RequestLoad and the
    /// refresh scan both enqueue it.
    /// </summary>
    private readonly Queue<Item> _queue = new();
    private readonly AutoResetEvent _newItemEvent = new(false);
    private readonly IDisposable? _backgroundFiber;

    /// <summary>
    /// Initializes a new instance of the <see cref="BackgroundRefreshCache{TKey, TValue}"/> class.
    /// </summary>
    /// <param name="load">The load function.</param>
    /// <param name="lifeTime">The life time of the data in cache. If not specified, infinite.</param>
    /// <param name="backgroundRefresh">The data is refreshed in the background after this delay. If not specified, disabled.</param>
    public BackgroundRefreshCache(Func<TKey, TValue?> load, TimeSpan? lifeTime = default, TimeSpan? backgroundRefresh = default)
    {
        _load = load;
        _lifeTime = lifeTime;
        _backgroundRefresh = backgroundRefresh;
        // The scan runs every 10 minutes whatever _backgroundRefresh is, so refreshes can happen
        // up to 10 minutes after RefreshTime.
        if (_backgroundRefresh.HasValue)
            _backgroundFiber = Fiber.StartEvery(() =>
            {
                // select which items need a refresh
                using var readLock = _rwLock.ReadOnlyLockScope();
                lock (_queue)
                {
                    var now = Time.Now.DateTimeUtc;
                    // Keys already queued are skipped so that one scan does not queue an item
                    // twice.
                    var existingKeySet = _queue.Select(i => i.Key()).ToHashSet();
                    foreach (var item in _items.Values.Where(i => DateTimeUtility.IsExpired(i.RefreshTime(), now) && !existingKeySet.Contains(i.Key())))
                        Enqueue(item);
                }
            }, UnitsUtility.Minutes(10), "BackgroundRefreshCache.Refresh");
        // we try to have only one reload at a time
        _reloadFiber = Fiber.Start("BackgroundRefreshCache.Load", Load);
    }

    void IAutoDisposable.LightDispose(bool d)
    {
        _backgroundFiber?.SafeDispose();
        _reloadFiber.Interrupt();
        _newItemEvent.Dispose();
    }

    /// <summary>
    /// Gets a value indicating whether the specified key is in cache.
    /// </summary>
    public bool ContainsKey(TKey key)
    {
        using (_rwLock.ReadOnlyLockScope())
            return _items.ContainsKey(key);
    }

    /// <summary>
    /// Gets the value associated with the specified key.
    /// This call may trigger a refresh, blocking,
    /// of the value.
    /// </summary>
    /// <param name="key">The key of the value to get.</param>
    /// <seealso cref="ContainsKey"/>
    public TValue? Get(TKey key) => GetItem(key, true)!.Value();

    /// <summary>
    /// Single consumer. It wakes on a new item or after one minute, then drains the queue
    /// completely.
    /// </summary>
    private void Load()
    {
        while (true)
        {
            _newItemEvent.WaitOne(UnitsUtility.Minutes(1));
            var failedItems = new List<Item>();
            while (true)
            {
                var item = Dequeue();
                if (item == null)
                    break;
                // A failed load is queued again after the drain, so it is retried on the next
                // wake-up with no limit.
                if (!Load(item))
                    failedItems.Add(item);
            }
            lock (_queue)
                foreach (var failedItem in failedItems)
                    _queue.Enqueue(failedItem);
        }
    }

    /// <summary>
    /// The value and expiry are set before LoadedEvent, so waiters never see the event without a
    /// value. The event stays set after the first load, so later reloads do not block readers.
    /// </summary>
    private bool Load(Item item)
    {
        try
        {
            item.SetValue(_load(item.Key()));
            SetLoadingItemExpiration(item);
            item.SetState(ReloadStatus.Idle);
            item.LoadedEvent().Set();
            return true;
        }
        catch (Exception exception)
        {
            Log9.WriteError($"Error while loading {item.Key()}: {exception}");
        }

        return false;
    }

    private Item? Dequeue()
    {
        lock (_queue)
            return _queue.Count == 0 ? null : _queue.Dequeue();
    }

    private void Enqueue(Item item)
    {
        lock (_queue)
        {
            _queue.Enqueue(item);
            _newItemEvent.Set();
        }
    }

    /// <summary>
    /// With create false, a missing key returns null without loading. An existing key still goes
    /// through RequestLoad and may block.
    /// </summary>
    private Item? GetItem(TKey key, bool create)
    {
        Item? item;
        using (var upgradableLock = _rwLock.UpgradableReadLockScope())
        {
            if (!_items.TryGetValue(key, out item))
            {
                if (!create)
                    return null;
                using (upgradableLock.WriteLock())
                    _items[key] = item = new(key);
            }
        }

        RequestLoad(item);
        return item;
    }

    /// <summary>
    /// Times are measured from the end of the load. For example, a 5-minute lifetime loaded at
    /// 12:00 expires at 12:05. With no lifetime, Expiry stays null.
    /// </summary>
    private void SetLoadingItemExpiration(Item item)
    {
        var now = Time.Now.DateTimeUtc;
        if (_lifeTime.HasValue)
            item.SetExpiry(now + _lifeTime);
        if (_backgroundRefresh.HasValue)
            item.SetRefreshTime(now + _backgroundRefresh);
    }

    /// <summary>
    /// An item enters Loading only from Queued, so an item already Loading is never queued twice
    /// from here. The wait happens outside the lock so other threads can request the same item.
    /// </summary>
    private void RequestLoad(Item item)
    {
        lock (item)
        {
            // an expired item has to be loaded again
            if (item.State() == ReloadStatus.Idle && DateTimeUtility.IsExpired(item.Expiry(), Time.Now.DateTimeUtc))
                item.SetState(ReloadStatus.Queued);
            // load now
            if (item.State() == ReloadStatus.Queued)
            {
                item.SetState(ReloadStatus.Loading);
                Enqueue(item);
            }
        }

        // Blocks only until the first successful load. After that, reads return the old value
        // while a reload runs.
        item.LoadedEvent().Wait();
    }

    /// <summary>
    /// Only Idle items are reset. A Queued or Loading item already has a load pending.
    /// </summary>
    private void ForceReload(Item item)
    {
        lock (item)
        {
            // we force only idle items (let the load finish)
            if (item.State() != ReloadStatus.Idle)
                return;
            item.SetState(ReloadStatus.Queued);
            RequestLoad(item);
        }
    }

    /// <summary>
    /// Forces the invalidate value associated with the specified key,
    /// while keeping it available.
    /// </summary>
    /// <param name="key">The key to invalidate.</param>
    public void Invalidate(TKey key)
    {
        var item = GetItem(key, false);
        if (item != null)
            ForceReload(item);
    }

    /// <summary>
    /// Forces the invalidate value associated with all keys,
    /// while keeping it available.
    /// </summary>
    public void Invalidate()
    {
        // Takes a snapshot under the read lock, so ForceReload, which waits, runs without holding
        // the cache lock.
        ImmutableArray<Item> items;
        using (_rwLock.ReadOnlyLockScope())
            items = ImmutableCollectionsMarshal.AsImmutableArray(_items.Values.ToArray());
        foreach (var item in items)
            ForceReload(item);
    }

    /// <summary>
    /// Clears all data in cache.
    /// </summary>
    public void Clear()
    {
        // Removed items already in the reload queue are still loaded, but they are no longer
        // reachable.
        using (_rwLock.ReadWriteLockScope())
            _items.Clear();
    }

    /// <summary>
    /// Clears the data for the specified key in cache.
    /// </summary>
    /// <param name="key">The key of the value to clear.</param>
    public void Clear(TKey key)
    {
        using (_rwLock.ReadWriteLockScope())
            _items.Remove(key);
    }

    public void Dispose() => this.DisposeSurrogate();

    /// <summary>
    /// Lifecycle: Queued, then Loading, then Idle. Expiry or invalidation moves an item back to
    /// Queued.
    /// </summary>
    private enum ReloadStatus
    {
        Idle,
        Queued,
        Loading,
    }

    private sealed class Item
    {
        /// <summary>
        /// The item's key.
        /// </summary>
        private readonly TKey _key;
        /// <summary>
        /// The value (if any).
        /// </summary>
        private TValue? _value;
        /// <summary>
        /// The item's expiration.
        /// </summary>
        private DateTime? _expiry;
        /// <summary>
        /// When to consider the item has to be refreshed.
        /// </summary>
        private DateTime? _refreshTime;
        /// <summary>
        /// Set once the item has been loaded.
        /// </summary>
        private readonly ManualResetEventSlim _loadedEvent = new(false);
        /// <summary>
        /// The item's reload status.
        /// </summary>
        private ReloadStatus _state = ReloadStatus.Queued;

        public Item(TKey key) => _key = key;

        public TKey Key() => _key;

        public TValue? Value() => _value;

        public void SetValue(TValue? value) => _value = value;

        public DateTime? Expiry() => _expiry;

        public void SetExpiry(DateTime? value) => _expiry = value;

        public DateTime? RefreshTime() => _refreshTime;

        public void SetRefreshTime(DateTime? value) => _refreshTime = value;

        public ManualResetEventSlim LoadedEvent() => _loadedEvent;

        public ReloadStatus State() => _state;

        public void SetState(ReloadStatus value) => _state = value;
    }
}
