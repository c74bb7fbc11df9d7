using System.Numerics;

namespace GalrozaOne.Utility;

/// <summary>
/// Integer helpers.
/// </summary>
public static class IntExtensions
{
    /// <summary>
    /// Rotates the bits of the value to the left (used to mix hash codes).
    /// </summary>
    public static int RotateLeft(this int value, int count)
        => (int)BitOperations.RotateLeft((uint)value, count);

    /// <summary>
    /// Adds two values where a null counts as 0; the result is null only when both are null.
    /// </summary>
    public static long? AddWeakNull(this long? a, long? b)
        => a == null && b == null ? null : (a ?? 0) + (b ?? 0);

    /// <summary>
    /// Subtracts two values where a null counts as 0; the result is null only when both are null.
    /// </summary>
    public static long? SubWeakNull(this long? a, long? b)
        => a == null && b == null ? null : (a ?? 0) - (b ?? 0);
}
