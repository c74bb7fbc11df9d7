namespace GalrozaOne.Collections;

/// <summary>
/// A comparer that compares by reference
/// </summary>
/// <typeparam name="TItem">The type of the item.</typeparam>
public class ReferenceEqualityComparer<TItem> : IEqualityComparer<TItem>
{
    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    /// <param name="x">The first object.</param>
    /// <param name="y">The second object.</param>
    /// <returns>
    /// <see langword="true" /> if the specified objects are equal; otherwise, <see langword="false" />.
    /// </returns>
    public bool Equals(TItem? x, TItem? y)
        => (object?)x == (object?)y;

    /// <summary>
    /// Returns a hash code for the specified object.
    /// </summary>
    /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
    /// <returns>A hash code for the specified object.</returns>
    public int GetHashCode(TItem obj)
        => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj!);
}
