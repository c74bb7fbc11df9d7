/*
 * Adapts both Recycler base classes to delegates: the constructor stores a factory and a reuse
 * predicate, and the Create and CanReuse overrides forward to them. The keyed variant's factory
 * receives the requested key, so callers can build an item matching that key.
 */
namespace GalrozaOne.Memory.Buffers;

public class LambdaRecycler<TItem> : Recycler<TItem>
{
    private readonly Func<TItem> creator;
    private readonly Func<TItem, bool> canReuse;

    public LambdaRecycler(Func<TItem> creator, Func<TItem, bool> canReuse)
    {
        this.creator = creator;
        this.canReuse = canReuse;
    }

    protected override bool CanReuse(TItem item)
        => canReuse(item);

    protected override TItem Create()
        => creator();
}

public class LambdaRecycler<TItem, TKey> : Recycler<TItem, TKey>
{
    private readonly Func<TKey, TItem> keyCreator;
    private readonly Func<TItem, bool> canReuse;

    public LambdaRecycler(Func<TKey, TItem> creator, Func<TItem, bool> canReuse)
    {
        this.keyCreator = creator;
        this.canReuse = canReuse;
    }

    protected override bool CanReuse(TItem item)
        => canReuse(item);

    protected override TItem Create(TKey key)
        => keyCreator(key);
}
