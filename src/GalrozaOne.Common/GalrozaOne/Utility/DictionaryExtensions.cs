using System.Collections.Generic;

namespace GalrozaOne.Utility;

/// <summary>
/// Dictionary helpers.
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Gets the value of the key, adding the one the factory creates when the key is absent.
    /// </summary>
    public static TValue TryGetOrAddNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
    {
        if (!dictionary.TryGetValue(key, out var value))
            dictionary[key] = value = create();
        return value;
    }

    /// <summary>
    /// Gets the value stored under <paramref name="key"/>, or the default value when there is none.
    /// </summary>
    public static TValue? TryGetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        => dictionary.TryGetValue(key, out var value) ? value : default;

    /// <summary>
    /// Stores <paramref name="value"/> under <paramref name="key"/>, or removes the key when the value is null.
    /// </summary>
    public static void SetOrRemove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue? value)
    {
        if (value is null)
            dictionary.Remove(key);
        else
            dictionary[key] = value;
    }
}
