/*
 * Handles returned by the recyclers' Get methods: each holds one item (plus its key in the keyed
 * form) and the recycler that issued it. Disposing the handle offers the item back through
 * PushBack; when CanReuse rejects it, the handle passes the item to TryDispose instead, and the
 * key too in the keyed form. The implicit conversion lets a handle stand where the item is
 * expected.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.Memory.Buffers;

public class RecyclerHandle<TItem> : IDisposableValue<TItem>
{
    internal RecyclerHandle(TItem item, Recycler<TItem> recycler)
    {
        this.item = item;
        this.owner = recycler;
    }

    private readonly TItem item;

    public TItem Value => item;

    private readonly Recycler<TItem> owner;

    public void Dispose()
    {
        if (!owner.PushBack(Value))
            Value.TryDispose();
    }

    public static implicit operator TItem(RecyclerHandle<TItem> recyclerHandle)
        => recyclerHandle.Value;
}

public class RecyclerHandle<TItem, TKey> : IDisposableValue<TItem>
{
    internal RecyclerHandle(KeyValuePair<TKey, TItem> kvp, Recycler<TItem, TKey> recycler)
    {
        this.pair = kvp;
        this.owner = recycler;
    }

    private readonly KeyValuePair<TKey, TItem> pair;

    public TItem Value => pair.Value;

    private readonly Recycler<TItem, TKey> owner;

    public void Dispose()
    {
        if (!owner.PushBack(pair))
        {
            pair.Key.TryDispose();
            pair.Value.TryDispose();
        }
    }

    public static implicit operator TItem(RecyclerHandle<TItem, TKey> recyclerHandle)
        => recyclerHandle.Value;
}
