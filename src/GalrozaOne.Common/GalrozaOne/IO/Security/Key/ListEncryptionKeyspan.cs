/*
 * Exposes a caller-owned byte list as an encryption keyspan, serving key slices as immutable
 * arrays and comparing instances by byte content, with reads, equality and hashing taken under the
 * instance's lock.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.Security.Key;

public sealed class ListEncryptionKeyspan : EncryptionKeyspan
{
    private readonly IReadOnlyList<byte> _rawKey;
    /// <summary>
    /// Guards reads of the list, which is held by reference and not copied.
    /// </summary>
    private readonly object _lock = new();

    public ListEncryptionKeyspan(IReadOnlyList<byte> rawKey)
    {
        _rawKey = rawKey;
    }

    public override int Length => _rawKey.Count;

    /// <summary>
    /// Skip and Take clamp to the list, so an offset past the end yields an empty array; the fresh
    /// array is wrapped without another copy.
    /// </summary>
    internal override ImmutableArray<byte> ReadBytes(int offset, int length)
    {
        lock (_lock)
            return ImmutableCollectionsMarshal.AsImmutableArray(_rawKey
                .Skip(offset)
                .Take(length)
                .ToArray());
    }

    #region Object overrides

    public bool Equals(ListEncryptionKeyspan other)
    {
        if (other == null) return false;
        // The same list instance is equal without walking it.
        if (ReferenceEquals(_rawKey, other._rawKey)) return true;
        lock (_lock)
            return _rawKey.SequenceEqual(other._rawKey);
    }

    public override bool Equals(object obj) => Equals(obj as ListEncryptionKeyspan);

    /// <summary>
    /// Only the first four bytes count: bytes 1,2 give rotl(0,3)^1=1, then rotl(1,3)^2=10, and
    /// equal lists share these bytes.
    /// </summary>
    public override int GetHashCode()
    {
        lock (_lock)
            return _rawKey.Take(4).Aggregate(0, (a, b) => int.RotateLeft(a, 3) ^ b);
    }

    #endregion
}
