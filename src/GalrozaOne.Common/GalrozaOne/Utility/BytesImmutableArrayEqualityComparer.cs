using System.Collections.Immutable;

namespace GalrozaOne.Utility;

/// <summary>
/// Immutable (readonly) bytes array, equality comparer
/// </summary>
public class BytesImmutableArrayEqualityComparer : IEqualityComparer<ImmutableArray<byte>>
{
    /// <summary>
    /// The default instance
    /// </summary>
    public static readonly BytesImmutableArrayEqualityComparer Default = new BytesImmutableArrayEqualityComparer();

    /// <summary>
    /// Equalses the specified x.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns></returns>
    public bool Equals(ImmutableArray<byte> x, ImmutableArray<byte> y)
    {
        return x.SafeSequenceEqual(y);
    }

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns></returns>
    public int GetHashCode(ImmutableArray<byte> obj)
    {
        // Same rotate-and-XOR hash as the plain byte array comparer, so equal contents hash alike
        // in both comparers.
        return obj.Aggregate(0, (a, b) => a.RotateLeft(7) ^ b);
    }
}
