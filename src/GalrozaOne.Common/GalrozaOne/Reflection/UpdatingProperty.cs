using System.Diagnostics;

namespace GalrozaOne.Reflection;

/// <summary>
/// An property that has updates
/// </summary>
[DebuggerDisplay("{Value}")]
public struct UpdatingProperty<TProperty>
{
    /// <summary>
    /// The updated delegate
    /// </summary>
    private PropertyUpdatedDelegate<TProperty>? _updated;

    /// <summary>
    /// The property value
    /// </summary>
    private TProperty? _value;

    /// <summary>
    /// Called when value is updated.
    /// </summary>
    public event PropertyUpdatedDelegate<TProperty>? Updated
    {
        add
        {
#pragma warning disable CA1854
            PropertyUpdatedDelegate<TProperty>? _l, _c;
            do
            {
                // Compare-and-swap loop: the combine is retried until no other thread changed the
                // delegate between read and write.
                _c = _l = _updated;
                var d = (PropertyUpdatedDelegate<TProperty>?)Delegate.Combine(_c, value);
                _l = Interlocked.CompareExchange(ref _updated, d, _c);
            } while (_l != _c);
#pragma warning restore CA1854
            // A new subscriber is called at once with the current value, which may be default if
            // nothing was set.
            value!(_value!);
        }
        remove
        {
#pragma warning disable CA1854
            PropertyUpdatedDelegate<TProperty>? _l, _c;
            do
            {
                _c = _l = _updated;
                var d = (PropertyUpdatedDelegate<TProperty>?)Delegate.Remove(_c, value);
                _l = Interlocked.CompareExchange(ref _updated, d, _c);
            } while (_l != _c);
#pragma warning restore CA1854
        }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public TProperty Value
    {
        // This is a struct, so copies hold their own value and subscribers; updates through a copy
        // do not reach the original.
        [DebuggerStepThrough]
        get => _value!;
        set => updateProperty(value);
    }

    /// <summary>
    /// Updates the property.
    /// </summary>
    private void updateProperty(TProperty value)
    {
        // Setting an equal value raises no notification.
        if (EqualityComparer<TProperty>.Default.Equals(_value, value))
            return;
        _value = value;
        _updated?.Invoke(value);
    }
}
