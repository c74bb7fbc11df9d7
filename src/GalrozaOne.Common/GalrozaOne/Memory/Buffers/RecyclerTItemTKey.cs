/*
 * Keyed pool of key/item pairs. Get scans the list under the lock for the first pair whose key
 * equals the requested one, removes it and hands it out; with no match it builds a new item
 * through Create(key). PushBack keeps a returned pair only when CanReuse accepts its item.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.Memory.Buffers;

/// <summary>
/// Allows temporary items to be recycled, and not recreated
/// </summary>
/// <typeparam name="TItem">The type of the item.</typeparam>
public abstract class Recycler<TItem, TKey> : IDisposable
{
    /// <summary>
    /// Creates the item.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    protected abstract TItem Create(TKey key);

    private readonly IList<KeyValuePair<TKey, TItem>> pairs = new List<KeyValuePair<TKey, TItem>>();

    protected Recycler()
    {
    }

    protected virtual bool CanReuse(TItem item)
        => true;

    public RecyclerHandle<TItem, TKey> Get(TKey key)
    {
        lock (pairs)
        {
            for (var i = 0; i < pairs.Count; i++)
            {
                var kvp = pairs[i];
                if (kvp.Key.Equals(key))
                {
                    pairs.RemoveAt(i);
                    return new(kvp, this);
                }
            }
        }

        // Creation runs after the lock is released, so a slow factory does not block other
        // threads' Get or PushBack.
        return new(new(key, Create(key)), this);
    }

    internal bool PushBack(KeyValuePair<TKey, TItem> kvp)
    {
        if (!CanReuse(kvp.Value))
            return false;
        lock (pairs)
            pairs.Add(kvp);
        return true;
    }

    public void Dispose()
    {
        lock (pairs)
        {
            pairs
                .ForEach(o =>
                {
                    // Only items are passed to TryDispose here, unlike the handle's rejection
                    // path, which also passes the key.
                    o.Value.TryDispose();
                });
            pairs.Clear();
        }
    }
}
