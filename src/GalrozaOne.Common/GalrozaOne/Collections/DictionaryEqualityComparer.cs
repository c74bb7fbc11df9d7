/*
 * Equality comparer for read-only dictionaries: they match when they have the same count and every
 * key of one is present in the other, with a value equal under the chosen value comparer.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.Collections;

/// <summary>
/// Compares dictionaries
/// </summary>
/// <typeparam name="TKey"></typeparam>
/// <typeparam name="TValue"></typeparam>
/// <seealso cref="System.Collections.Generic.EqualityComparer{T}" />
public sealed class DictionaryEqualityComparer<TKey, TValue> : IEqualityComparer<IReadOnlyDictionary<TKey, TValue>>
{
    private readonly IEqualityComparer<TValue> _valueComparer;

    public DictionaryEqualityComparer(IEqualityComparer<TValue> valueComparer = null)
    {
        // Null falls back to the default comparer for TValue.
        _valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
    }

    /// <summary>
    /// The default comparer
    /// </summary>
    public static readonly DictionaryEqualityComparer<TKey, TValue> Default = new(null);

    public bool Equals(IReadOnlyDictionary<TKey, TValue> x, IReadOnlyDictionary<TKey, TValue> y)
    {
        if (x == null) return y == null;
        if (y == null) return false;
        if (x.Count != y.Count) return false;
        foreach (var (key, xValue) in x)
            if (!y.TryGetValue(key, out var yValue) || !_valueComparer.Equals(xValue, yValue))
                return false;
        return true;
    }

    public int GetHashCode(IReadOnlyDictionary<TKey, TValue> obj)
    {
        // Seeds with the count and XORs the key hashes, so key order does not matter and values
        // are ignored, which keeps equal dictionaries hash-equal; e.g. count 2 with key hashes 5
        // and 3 gives 2^5^3 = 4.
        return obj.Keys.Aggregate(obj.Count, (a, b) => a ^ b.GetSafeHashCode());
    }
}
