/*
 * Pairs a key with an existing sequence so it can be used as a LINQ grouping, and passes every
 * enumeration straight through to that sequence.
 */
using System.Collections;

namespace GalrozaOne.Collections;

public sealed class EnumerableGrouping<TKey, TItem> : IGrouping<TKey, TItem>
{
    /// <summary>
    /// Stored as given and never cached, so later changes to the source show up on the next
    /// enumeration.
    /// </summary>
    private readonly IEnumerable<TItem> _items;
    private readonly TKey _key;

    public EnumerableGrouping(TKey key, IEnumerable<TItem> items)
    {
        _items = items;
        _key = key;
    }

    /// <summary>
    /// Gets the key.
    /// </summary>
    /// <value>The key.</value>
    public TKey Key => _key;

    /// <inheritdoc />
    public IEnumerator<TItem> GetEnumerator() => _items.GetEnumerator();

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
