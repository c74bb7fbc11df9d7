using System.Collections.Generic;

namespace GalrozaOne.Utility;

/// <summary>
/// Counters kept in dictionaries
/// </summary>
public static class DictionaryArithmeticExtensions
{
    /// <summary>
    /// Adds the value to the counter of the key (a missing counter starts at zero) under a lock on the dictionary,
    /// and returns the new count.
    /// </summary>
    public static long InterlockedAdd<TKey>(this IDictionary<TKey, long> dictionary, TKey key, long value)
    {
        lock (dictionary)
        {
            var count = (dictionary.TryGetValue(key, out var current) ? current : 0) + value;
            dictionary[key] = count;
            return count;
        }
    }
}
