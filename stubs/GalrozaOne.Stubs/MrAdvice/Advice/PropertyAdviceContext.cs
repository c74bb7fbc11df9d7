// Stand-in for the aspect weaver's API (MrAdvice): the advised property access.
using System;
using System.Reflection;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// The advised property access: a get (with <see cref="ReturnValue"/>) or a set (with <see cref="Value"/>).
/// </summary>
public class PropertyAdviceContext : AdviceContext
{
    private readonly Func<object> _getter;
    private readonly Action<object> _setter;

    /// <summary>
    /// Initializes a new instance of the <see cref="PropertyAdviceContext"/> class.
    /// </summary>
    /// <param name="target">The instance.</param>
    /// <param name="targetProperty">The property.</param>
    /// <param name="isGetter">true for a get.</param>
    /// <param name="value">The value set (for a set).</param>
    /// <param name="getter">The property's own getter, run by <see cref="Proceed"/>.</param>
    /// <param name="setter">The property's own setter, run by <see cref="Proceed"/>.</param>
    public PropertyAdviceContext(object target, PropertyInfo targetProperty, bool isGetter, object value, Func<object> getter = null, Action<object> setter = null)
        : base(target, targetProperty.DeclaringType)
    {
        TargetProperty = targetProperty;
        IsGetter = isGetter;
        Value = value;
        _getter = getter;
        _setter = setter;
    }

    /// <summary>
    /// Gets the advised property.
    /// </summary>
    public PropertyInfo TargetProperty { get; }

    /// <summary>
    /// Gets whether this is a get (otherwise a set).
    /// </summary>
    public bool IsGetter { get; }

    /// <summary>
    /// Gets whether this is a set.
    /// </summary>
    public bool IsSetter => !IsGetter;

    /// <summary>
    /// Gets or sets the value being set.
    /// </summary>
    public object Value { get; set; }

    /// <summary>
    /// Gets or sets the value a get returns.
    /// </summary>
    public object ReturnValue { get; set; }

    /// <summary>
    /// Runs the property's own accessor.
    /// </summary>
    public void Proceed()
    {
        if (IsGetter)
        {
            if (_getter != null)
                ReturnValue = _getter();
        }
        else
            _setter?.Invoke(Value);
    }
}
