using System;

/// <summary>
/// Array helpers
/// </summary>
internal static class ArrayHelpers
{
    /// <summary>
    /// Gets the top of an array.
    /// </summary>
    /// <typeparam name="T">Type of values</typeparam>
    /// <param name="array">The array.</param>
    /// <returns>First value if any, default if array is empty.</returns>
    internal static T? FirstOrDefault<T>(T[] array)
    {
        // Null is rejected rather than treated as empty.
        if (array == null)
            throw new ArgumentNullException();
        // For an empty array, returns default(T): null for reference types, zero for numeric
        // types.
        return array.Length != 0 ? array[0] : default;
    }

    /// <summary>
    /// Determines whether array contains something.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="array">The array.</param>
    /// <returns>
    ///   <c>true</c> if the specified array is not empty; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="System.ArgumentNullException"></exception>
    internal static bool HasItems<T>(T[] array)
    {
        if (array == null)
            throw new ArgumentNullException();
        // Only null throws; an empty array returns false.
        return array.Length != 0;
    }
}
