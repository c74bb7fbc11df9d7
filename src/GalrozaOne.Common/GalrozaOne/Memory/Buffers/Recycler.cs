using GalrozaOne.Utility;

namespace GalrozaOne.Memory.Buffers;

/// <summary>
/// Allows temporary items to be recycled, and not recreated
/// </summary>
/// <typeparam name="TItem">The type of the item.</typeparam>
public abstract class Recycler<TItem> : IDisposable
{
    /// <summary>
    /// Creates the item.
    /// </summary>
    /// <returns></returns>
    protected abstract TItem Create();

    /// <summary>
    /// Also serves as the lock for all pool access.
    /// </summary>
    private readonly IList<TItem> items = new List<TItem>();

    protected Recycler()
    {
    }

    protected virtual bool CanReuse(TItem item)
        => true;

    public RecyclerHandle<TItem> Get()
    {
        lock (items)
        {
            // With an empty pool a new item is created inside the lock, so Create runs under it.
            if (items.Count == 0)
                return new RecyclerHandle<TItem>(Create(), this);
            // Taking from the front means the oldest returned item is lent first.
            var item = items[0];
            items.RemoveAt(0);
            return new RecyclerHandle<TItem>(item, this);
        }
    }

    internal bool PushBack(TItem item)
    {
        // Checked outside the lock, so CanReuse must be thread-safe by itself.
        if (!CanReuse(item))
            return false;
        lock (items)
            items.Add(item);
        return true;
    }

    /// <summary>
    /// Only pooled items are disposed; items currently lent out are not tracked.
    /// </summary>
    public void Dispose()
    {
        lock (items)
        {
            items
                .ForEach(o => o.TryDispose());
            items.Clear();
        }
    }
}
