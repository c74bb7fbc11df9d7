namespace GalrozaOne.Utility;

/// <summary>
/// Bytes equality comparer
/// </summary>
public class BytesEqualityComparer : IEqualityComparer<byte[]>
{
    /// <summary>
    /// Default instance
    /// </summary>
    public static readonly BytesEqualityComparer Default = new BytesEqualityComparer();

    /// <summary>
    /// Equalses the specified x.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns></returns>
    public bool Equals(byte[]? x, byte[]? y)
    {
        return x.SafeSequenceEqual(y);
    }

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns></returns>
    public int GetHashCode(byte[] obj)
    {
        // Each byte is XORed into the running hash after a 7-bit left rotation, so byte order
        // changes the hash, e.g. [1,2] gives 130 and [2,1] gives 257.
        return obj.Aggregate(0, (a, b) => a.RotateLeft(7) ^ b);
    }
}
