using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.Log;

namespace GalrozaOne.IO.Security.Key;

public abstract class EncryptionKeyspan
{
    public abstract int Length { get; }

    internal abstract ImmutableArray<byte> ReadBytes(int offset, int length);

    /// <summary>
    /// Gets the keyspan at <paramref name="offset"/>.
    /// </summary>
    /// <param name="offset">The index from where to start the key.</param>
    public EncryptionKey this[int offset] => GetKey(offset);

    /// <summary>
    /// Gets the keyspan at <paramref name="offset"/>.
    /// </summary>
    /// <param name="offset">The index from where to start the key.</param>
    public EncryptionKey GetKey(int offset) => new(offset, this);

    public byte[] ToArray() => GetWrappedBytes(0, Length).ToArray();

    internal ImmutableArray<byte> GetWrappedBytes(int offset, int length)
    {
        // Reduces the offset into range, so offset 40 on a 32-byte keyspan starts reading at 8.
        offset %= Length;
        // Contiguous reads skip the warning and the copy below.
        if (offset + length <= Length)
            return ReadBytes(offset, length);
        Log9.WriteWarning($"Wrapping key (length={Length}) to go up to [{offset}..{offset + length}]");
        // Example: on a 32-byte keyspan, offset 30 and length 5 give bytes 30 and 31, then bytes 0
        // to 2.
        return ImmutableCollectionsMarshal.AsImmutableArray(GetKeyspanWrapEnumerable(offset, length).ToArray());
    }

    private IEnumerable<byte> GetKeyspanWrapEnumerable(int offset, int length)
    {
        // Takes bytes up to the keyspan end, then recurses from 0, so a length several times the
        // keyspan repeats it.
        var tailLength = Math.Min(length, Length - offset);
        // Ends the recursion once no bytes remain.
        if (tailLength == 0) return Array.Empty<byte>();
        return ReadBytes(offset, tailLength).ToArray().Concat(GetKeyspanWrapEnumerable(0, length - tailLength));
    }

    public static implicit operator EncryptionKeyspan(byte[] key) => new RawEncryptionKeyspan(key);
}
