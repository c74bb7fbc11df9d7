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
}
