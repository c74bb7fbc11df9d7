using System.Diagnostics;

namespace GalrozaOne.Reflection;

/// <summary>
/// A wrapper around a weak reference, with implicit operators.
/// </summary>
public struct WeakReference<TReference> where TReference : class
{
    private readonly WeakReference _weakReference;

    /// <summary>
    /// Initializes a new instance of the <see cref="WeakReference{TReference}"/> structure.
    /// </summary>
    public WeakReference(TReference reference)
    {
        // The target is tracked without keeping it alive, so it can be collected once no strong
        // reference remains.
        _weakReference = new WeakReference(reference);
    }

    /// <summary>
    /// Gets the target.
    /// </summary>
    public TReference? Target
    {
        // Returns null once the target has been collected.
        [DebuggerStepThrough]
        get => _weakReference.Target as TReference;
    }

    /// <summary>
    /// Performs an implicit conversion from <typeparamref name="TReference"/> to <see cref="WeakReference{TReference}"/>.
    /// </summary>
    public static implicit operator WeakReference<TReference>(TReference reference)
    {
        return new(reference);
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="WeakReference{TReference}"/> to <typeparamref name="TReference"/>.
    /// </summary>
    public static implicit operator TReference?(WeakReference<TReference> weakReference)
    {
        // The conversion yields null once the target has been collected, so callers must check the
        // result.
        return weakReference.Target;
    }
}
