namespace GalrozaOne.Collections;

/// <summary>
/// An <see cref="Indexed{TIndex,TValue}"/> that can hold just a simple value
/// </summary>
/// <typeparam name="TIndex">The index type.</typeparam>
/// <typeparam name="TValue">The value type.</typeparam>
public class IndexedHolder<TIndex, TValue> : Indexed<TIndex, TValue>
{
    /// <summary>
    /// Used only when no setter is available; the holder then keeps the last index and value
    /// written through Set.
    /// </summary>
    private TIndex _index;
    private TValue _value;

    public IndexedHolder(Func<TIndex, TValue> getter, Action<TIndex, TValue>? setter = null)
        : base(getter, setter!)
    {
    }

    /// <inheritdoc />
    public override object Get(object index) => Setter == null ? _value : base.Get(index);

    /// <inheritdoc />
    public override void Set(object index, object value)
    {
        // With a null setter the value is stored locally instead of calling Setter, which would
        // otherwise throw.
        if (Setter == null)
        {
            _index = (TIndex)index;
            _value = (TValue)value;
        }
        else
            base.Set(index, value);
    }

    /// <summary>
    /// Sets the specified indexed holder content.
    /// </summary>
    /// <param name="indexedHolder">The indexed holder.</param>
    /// <returns></returns>
    public TValue Set(IndexedHolder<TIndex, TValue> indexedHolder)
    {
        // Copies the other holder's stored pair; if this instance has a setter, the pair is
        // forwarded to it instead.
        Set(indexedHolder._index, indexedHolder._value);
        return indexedHolder._value;
    }
}
