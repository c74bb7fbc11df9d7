/*
 * Holds an immutable copy of a byte sequence and compares instances by content, so equal bytes
 * give equal instances and equal hash codes.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace GalrozaOne.Security;

public sealed class SecureBytes
{
    private readonly ImmutableArray<byte> _bytes;

    /// <summary>
    /// ToArray takes a fresh array from the input, and AsImmutableArray wraps it without a second
    /// copy; no caller keeps a reference to it.
    /// </summary>
    public SecureBytes(IEnumerable<byte> bytes) => _bytes = ImmutableCollectionsMarshal.AsImmutableArray(bytes.ToArray());

    /// <summary>
    /// Exposes the secure bytes as an array.
    /// Use this method with special care.
    /// </summary>
    /// <returns></returns>
    public byte[] ToArray() => _bytes.ToArray();

    public ImmutableArray<byte> AsBytes() => _bytes;

    public bool Equals(SecureBytes? other)
    {
        // A null argument, including a non-SecureBytes object passed through Equals(object),
        // compares as unequal.
        if (other == null)
            return false;
        return _bytes.SequenceEqual(other._bytes);
    }

    public override bool Equals(object? obj) => Equals(obj as SecureBytes);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        // Hashes each byte in order, matching the sequence comparison in Equals.
        foreach (var b in _bytes)
            hash.Add(b);
        return hash.ToHashCode();
    }
}
