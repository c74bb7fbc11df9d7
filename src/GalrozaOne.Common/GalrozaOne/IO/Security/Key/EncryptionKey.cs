/*
 * Pairs a start offset with a keyspan and reads key bytes from that offset, wrapping around the
 * keyspan's end when more bytes are requested than remain. Equality and hashing combine the offset
 * with the keyspan's own equality.
 */
using System.Collections.Immutable;

namespace GalrozaOne.IO.Security.Key;

public readonly struct EncryptionKey
{
    private readonly EncryptionKeyspan _keyspan;
    private readonly int _offset;

    public EncryptionKey(int offset, EncryptionKeyspan keyspan)
    {
        _offset = offset;
        _keyspan = keyspan;
    }

    public EncryptionKeyspan Keyspan => _keyspan;
    public int Offset => _offset;
    /// <summary>
    /// Counts the bytes left before the keyspan's end; for example, a 32-byte keyspan at offset 8
    /// gives 24.
    /// </summary>
    public int Length => _keyspan.Length - _offset;

    /// <summary>
    /// A length past the end wraps back to byte 0, because GetWrappedBytes takes the offset modulo
    /// the keyspan length.
    /// </summary>
    public ImmutableArray<byte> GetKey(int length) => _keyspan.GetWrappedBytes(_offset, length);

    /// <summary>
    /// The byte array first becomes a RawEncryptionKeyspan, and the key starts at its first byte.
    /// </summary>
    public static implicit operator EncryptionKey(byte[] key) => new(0, key);

    #region Object overrides

    public bool Equals(EncryptionKey encryptionKey)
    {
        if (Offset != encryptionKey.Offset) return false;
        return Keyspan.Equals(encryptionKey.Keyspan);
    }

    public override bool Equals(object obj) => obj is EncryptionKey encryptionKey && Equals(encryptionKey);

    public override int GetHashCode() => _offset ^ _keyspan.GetHashCode();

    #endregion
}
