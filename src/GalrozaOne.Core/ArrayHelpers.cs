using System;

/// <summary>
/// Extensions for arrays
/// </summary>
internal static class ArrayHelpers
{
    /// <summary>
    /// Determines whether the specified array has elements.
    /// </summary>
    internal static bool HasElements<T>(this T[] array)
    {
        // Null is rejected rather than treated as empty, so callers cannot use this as a null
        // check.
        if (array == null)
            throw new ArgumentNullException();
        // An empty array counts as having no elements.
        return array.Length != 0;
    }
}
