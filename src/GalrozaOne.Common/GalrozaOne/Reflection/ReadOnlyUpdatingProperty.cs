using System.Diagnostics;

namespace GalrozaOne.Reflection;

/// <summary>
/// Updating property
/// </summary>
/// <typeparam name="TProperty">The type of the property.</typeparam>
[DebuggerDisplay("{Value}")]
public class ReadOnlyUpdatingProperty<TProperty>
{
    /// <summary>
    /// The updated event (wrapper)
    /// </summary>
    private PropertyUpdatedDelegate<TProperty>? _updated;

    /// <summary>
    /// The value
    /// </summary>
    private TProperty? _value = default;

    /// <summary>
    /// Creates an <see cref="ReadOnlyUpdatingProperty{TProperty}"/> from an existing <see cref="UpdatingProperty{TProperty}"/>.
    /// </summary>
    /// <param name="source">The source.</param>
    public ReadOnlyUpdatingProperty(ref UpdatingProperty<TProperty> source) =>
        // we update when source is modified
        source.Updated += OnUpdated;

    /// <summary>
    /// Adds a handler to the updated event, thread-safely.
    /// </summary>
    /// <param name="handler">The handler.</param>
    private void AddUpdatedHandler(PropertyUpdatedDelegate<TProperty>? handler)
    {
        // Lock-free add: the combined delegate is stored only if _updated still holds the value it
        // was built from; if another thread changed it meanwhile, the loop rebuilds from the new
        // value.
        var current = _updated;
        PropertyUpdatedDelegate<TProperty>? previous;
        do
        {
            previous = current;
            var combined = (PropertyUpdatedDelegate<TProperty>?)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref _updated, combined, previous);
        } while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Removes a handler from the updated event, thread-safely.
    /// </summary>
    /// <param name="handler">The handler.</param>
    private void RemoveUpdatedHandler(PropertyUpdatedDelegate<TProperty>? handler)
    {
        // Same compare-and-retry loop as adding; removing a handler that was never added leaves
        // the list unchanged.
        var current = _updated;
        PropertyUpdatedDelegate<TProperty>? previous;
        do
        {
            previous = current;
            var remaining = (PropertyUpdatedDelegate<TProperty>?)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref _updated, remaining, previous);
        } while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Occurs when updated.
    /// </summary>
    public event PropertyUpdatedDelegate<TProperty>? Updated
    {
        add
        {
            AddUpdatedHandler(value);
            // A new subscriber is called at once with the current value, which is default if the
            // source has not yet reported one; a null handler throws here after the add.
            value!(_value!);
        }
        remove => RemoveUpdatedHandler(value);
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    public TProperty Value => _value!;

    /// <summary>
    /// Called when updated.
    /// </summary>
    /// <param name="value">The value.</param>
    private void OnUpdated(TProperty value)
    {
        // Equal values are ignored, so listeners only hear about real changes.
        if (EqualityComparer<TProperty>.Default.Equals(_value, value)) return;
        _value = value;
        // The field is read once, so handlers removed on another thread during the call may still
        // get this value.
        _updated?.Invoke(value);
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="ReadOnlyUpdatingProperty{TProperty}"/> to <typeparamref name="TProperty" />.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <returns>The internal <typeparamref name="TProperty" /></returns>
    public static implicit operator TProperty(ReadOnlyUpdatingProperty<TProperty> property) => property.Value;
}
