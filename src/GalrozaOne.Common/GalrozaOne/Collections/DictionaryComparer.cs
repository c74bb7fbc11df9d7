namespace GalrozaOne.Collections;

/// <summary>
/// Compares dictionaries
/// </summary>
public class DictionaryComparer
{
    /// <summary>
    /// Gets the default comparer.
    /// </summary>
    public static readonly DictionaryComparer Default = new();

    /// <summary>
    /// Tests whether two dictionaries are equal
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <param name="valueComparer">The value comparer.</param>
    /// <returns>
    ///   <c>true</c> if the specified a is equal; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals<TKey, TValue>(IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b,
        IEqualityComparer<TValue> valueComparer = null)
    {
        // Equal counts plus every key of a being found in b with an equal value means the two
        // dictionaries have the same key set.
        valueComparer ??= EqualityComparer<TValue>.Default;
        if (a.Count != b.Count)
            return false;
        foreach (var (key, valueA) in a)
            if (!b.TryGetValue(key, out var valueB) || !valueComparer.Equals(valueA, valueB))
                return false;
        return true;
    }
}
