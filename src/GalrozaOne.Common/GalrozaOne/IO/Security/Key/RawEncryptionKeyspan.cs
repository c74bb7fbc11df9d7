/*
 * Holds a private copy of key bytes in an immutable array and hands out slices of it to the base
 * keyspan's reads. Equality and hashing compare byte contents rather than references.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.Security.Key;

public sealed class RawEncryptionKeyspan : EncryptionKeyspan
{
    private readonly ImmutableArray<byte> _rawKey;

    public RawEncryptionKeyspan(IEnumerable<byte> rawKey)
    {
        // ToArray snapshots the sequence into a new array, so later changes to a caller's array do
        // not alter the key.
        _rawKey = ImmutableCollectionsMarshal.AsImmutableArray(rawKey.ToArray());
    }

    public override int Length => _rawKey.Length;

    internal override ImmutableArray<byte> ReadBytes(int offset, int length)
    {
        // Copies bytes offset through offset+length-1 into a fresh array; offset 4 with length 3
        // returns bytes 4, 5 and 6.
        return ImmutableCollectionsMarshal.AsImmutableArray(_rawKey[offset..(offset + length)].AsSpan().ToArray());
    }

    #region Equality members

    public bool Equals(RawEncryptionKeyspan other)
    {
        if (other == null) return false;

        return BytesImmutableArrayEqualityComparer.Default.Equals(_rawKey, other._rawKey);
    }

    /// <summary>
    /// Any object that is not a RawEncryptionKeyspan turns into null here, so the comparison
    /// returns false.
    /// </summary>
    public override bool Equals(object obj) => Equals(obj as RawEncryptionKeyspan);

    public override int GetHashCode() => BytesImmutableArrayEqualityComparer.Default.GetHashCode(_rawKey);

    #endregion
}
