using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Utility;

namespace GalrozaOne.Collections;
/// <summary>
/// Compares two sequences, item by item
/// </summary>
public class SequenceEqualityComparer<TItem> : IEqualityComparer<IEnumerable<TItem>>
{
    /// <summary>
    /// The default
    /// </summary>
    public static readonly SequenceEqualityComparer<TItem> Default = new();

    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    public bool Equals(IEnumerable<TItem> x, IEnumerable<TItem> y)
    {
        // Exactly one null argument means unequal; two nulls are treated as equal just below.
        if (x == null != (y == null))
            return false;
        // Both are null here, since the check above already ruled out a mix.
        if (x == null)
            return true;
        // now, have a look, item by item
        return x.SequenceEqual(y);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    public int GetHashCode(IEnumerable<TItem> obj)
        => obj.Aggregate(1, (a, b) => a.RotateLeft(1) ^ b.GetSafeHashCode());
}
