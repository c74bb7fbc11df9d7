namespace GalrozaOne.Collections;

/// <summary>
/// A supplier that provides objects from their hashable keys
/// </summary>
public class Indexed<TIndex, TValue> : Indexed
{
    /// <summary>
    /// The getter
    /// </summary>
    protected readonly Func<TIndex, TValue> Getter;

    /// <summary>
    /// The setter
    /// </summary>
    protected readonly Action<TIndex, TValue> Setter;

    /// <summary>
    /// Initializes a new instance of the <see cref="Indexed{TIndex, TRecord}"/> class.
    /// </summary>
    /// <param name="getter">The getter.</param>
    /// <param name="setter">The setter.</param>
    public Indexed(Func<TIndex, TValue> getter, Action<TIndex, TValue> setter)
    {
        // Either delegate may be null; the indexer and Get/Set then fail with a null reference
        // when used.
        Getter = getter;
        Setter = setter;
    }

    /// <summary>
    /// Gets <see cref="TValue"/> with the specified index.
    /// </summary>
    public new TValue this[TIndex index]
    {
        get => Getter(index);
        // Setter is called even when null here; only IndexedHolder guards against that case.
        set => Setter(index, value);
    }

    /// <inheritdoc />
    public override object Get(object index) => Getter((TIndex)index);

    /// <inheritdoc />
    public override void Set(object index, object value) => Setter((TIndex)index, (TValue)value);
}
