using System;
using System.Collections.Generic;

namespace GalrozaOne.Utility;

/// <summary>
/// Read-only dictionary helpers.
/// </summary>
public static class ReadOnlyDictionaryExtensions
{
    /// <summary>
    /// Gets the value stored under the key, or a new one that the factory creates for it (not stored) when there is none
    /// (or no dictionary).
    /// </summary>
    public static TValue TryGetOrNew<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue>? dictionary, TKey key, Func<TKey, TValue> create)
        => dictionary != null && dictionary.TryGetValue(key, out var value) ? value : create(key);
}
