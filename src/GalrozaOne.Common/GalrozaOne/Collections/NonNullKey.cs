using System.Diagnostics;
using GalrozaOne.Utility;

namespace GalrozaOne.Collections;

/// <summary>
/// A non-null holder for null-compatible keys
/// </summary>
/// <typeparam name="TKey"></typeparam>
[DebuggerDisplay("{Key}")]
public readonly struct NonNullKey<TKey> : IEquatable<NonNullKey<TKey>>
    where TKey : class
{
    /// <summary>
    /// May be null; the struct itself is never null, which lets a null key be used where a non-null
    /// key is required.
    /// </summary>
    private readonly TKey _key;

    /// <summary>
    /// Initializes a new instance of the <see cref="NonNullKey{TKey}"/> struct.
    /// </summary>
    /// <param name="key">The key.</param>
    public NonNullKey(TKey key)
    {
        _key = key;
    }

    /// <summary>
    /// Gets the key.
    /// </summary>
    /// <value>
    /// The key.
    /// </value>
    public TKey Key => _key;

    /// <summary>
    /// Performs an implicit conversion from <see cref="TKey"/> to <see cref="NonNullKey{TKey}"/>.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>The result of the conversion.</returns>
    public static implicit operator NonNullKey<TKey>(TKey key) => new NonNullKey<TKey>(key);

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        // Any other type, including a bare TKey, compares unequal even when it holds the same
        // reference.
        if (obj is NonNullKey<TKey> objKey)
            return Equals(objKey);
        return false;
    }

    /// <inheritdoc />
    public bool Equals(NonNullKey<TKey> other)
        => _key.SafeEquals(other.Key);

    /// <inheritdoc />
    public override int GetHashCode()
        => _key.GetSafeHashCode();
}
