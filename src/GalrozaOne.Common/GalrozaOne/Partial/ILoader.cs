using System.Collections.Generic;

namespace GalrozaOne.Partial;

/// <summary>
///     Loads values by key, combining values of sub-keys
/// </summary>
/// <typeparam name="TKey">The type of the key.</typeparam>
/// <typeparam name="TValue">The type of the value.</typeparam>
public interface ILoader<TKey, TValue>
{
    /// <summary>
    ///     Gets the root key.
    /// </summary>
    TKey RootKey { get; }

    /// <summary>
    ///     Resets this instance.
    /// </summary>
    void Reset();

    /// <summary>
    ///     Gets the sub keys of the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>Sub keys</returns>
    IEnumerable<TKey> GetSubKeys(TKey key);

    /// <summary>
    ///     Gets the value for the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>The value</returns>
    TValue GetValue(TKey key);

    /// <summary>
    ///     Combines two values.
    /// </summary>
    /// <param name="a">The first value.</param>
    /// <param name="b">The second value.</param>
    /// <returns>Combined value</returns>
    TValue Combine(TValue a, TValue b);
}
