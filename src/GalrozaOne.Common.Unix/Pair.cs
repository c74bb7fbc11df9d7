using System.Diagnostics;

/// <summary>
/// Simple pair
/// </summary>
/// <typeparam name="T0">The type of the first item</typeparam>
/// <typeparam name="T1">The type of the second item</typeparam>
sealed class Pair<T0, T1>
{
    /// <summary>
    /// Backing field for <see cref="First"/>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 _first;

    /// <summary>
    /// Backing field for <see cref="Second"/>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 _second;

    /// <summary>
    /// Initializes a new instance of the <see cref="Pair{T0, T1}"/> class.
    /// </summary>
    /// <param name="first">The first item.</param>
    /// <param name="second">The second item.</param>
    [DebuggerHidden]
    public Pair(T0 first, T1 second)
    {
        _first = first;
        _second = second;
    }

    /// <summary>
    /// Gets the first item.
    /// </summary>
    public T0 First()
    {
        return _first;
    }

    /// <summary>
    /// Gets the second item.
    /// </summary>
    public T1 Second()
    {
        return _second;
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    [DebuggerHidden]
    public override bool Equals(object? obj)
    {
        var other = obj as Pair<T0, T1>;
        // Only reference equality is checked here, as == is not overloaded, so a pair is equal to
        // itself without any item comparison.
        if (this == other) return true;
        // A null or a different type is never equal; otherwise both items are compared with their
        // default comparers.
        return other is not null && EqualityComparer<T0>.Default.Equals(_first, other._first) && EqualityComparer<T1>.Default.Equals(_second, other._second);
    }

    /// <summary>Returns the hash code for this instance.</summary>
    /// <returns>
    /// A 32-bit signed integer that is the hash code for this instance.
    /// </returns>
    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Mixes the two item hashes in order, so swapping items usually changes the hash; overflow
        // wraps in the default unchecked context.
        var hashCode = 1709205513;
        hashCode = (hashCode + EqualityComparer<T0>.Default.GetHashCode(_first)) * -1521134295;
        return (hashCode + EqualityComparer<T1>.Default.GetHashCode(_second));
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    [DebuggerHidden]
    public override string ToString()
    {
        // The labels t and provider are printed as they stand, whatever the items actually hold.
        return $"{{ t = {_first}, provider = {_second} }}";
    }
}
