using System;

/// <summary>
/// Offers array empty check
/// </summary>
internal static class ArrayChecks
{
    /// <summary>
    /// Determines whether the specified array is not empty.
    /// </summary>
    /// <typeparam name="T">Item type of the array</typeparam>
    /// <param name="array">The array.</param>
    /// <returns><code>true</code> if the specified array is not empty; otherwise, <c>false</c>.</returns>
    internal static bool IsNotEmpty<T>(T[] array) => (array ?? throw new ArgumentNullException()).Length != 0;
}
