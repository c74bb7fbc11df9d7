// Stand-in for the Pbkdf2 library's Pbkdf2DeriveBytes (not served by a package registry): PBKDF2
// (RFC 8018, section 5.2), whose output blocks can be computed in any order, so any range of the
// derived bytes can be read directly.
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Pbkdf2;

/// <summary>
/// PBKDF2 over a pseudo-random function given by the subclass.
/// </summary>
public abstract class Pbkdf2DeriveBytes : DeriveBytes
{
    private readonly byte[] _salt;
    private readonly int _iterations;
    private int _position;

    protected Pbkdf2DeriveBytes(byte[] salt, int iterations)
    {
        _salt = salt ?? throw new ArgumentNullException(nameof(salt));
        if (iterations < 1)
            throw new ArgumentOutOfRangeException(nameof(iterations));
        _iterations = iterations;
    }

    /// <summary>Output length of the pseudo-random function, in bytes.</summary>
    protected abstract int BlockLength { get; }

    /// <summary>The pseudo-random function, keyed with the password.</summary>
    protected abstract byte[] PseudoRandomFunction(byte[] data);

    /// <summary>Returns the next bytes of the derived key.</summary>
    public override byte[] GetBytes(int cb)
    {
        var bytes = GetBytes(_position, cb);
        _position += cb;
        return bytes;
    }

    /// <summary>Returns the derived bytes from offset, count long.</summary>
    public byte[] GetBytes(int offset, int count)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        var result = new byte[count];
        var blockLength = BlockLength;
        var done = 0;
        while (done < count)
        {
            var position = offset + done;
            var blockIndex = position / blockLength;
            var inBlock = position % blockLength;
            var block = ComputeBlock(blockIndex + 1);
            var length = Math.Min(blockLength - inBlock, count - done);
            Array.Copy(block, inBlock, result, done, length);
            done += length;
        }
        return result;
    }

    /// <summary>T_i = U_1 xor ... xor U_c, with U_1 = PRF(salt || INT(i)) and U_j = PRF(U_j-1).</summary>
    private byte[] ComputeBlock(int index)
    {
        var first = new byte[_salt.Length + 4];
        _salt.CopyTo(first, 0);
        BinaryPrimitives.WriteInt32BigEndian(first.AsSpan(_salt.Length), index);
        var u = PseudoRandomFunction(first);
        var t = (byte[])u.Clone();
        for (var j = 1; j < _iterations; j++)
        {
            u = PseudoRandomFunction(u);
            for (var k = 0; k < t.Length; k++)
                t[k] ^= u[k];
        }
        return t;
    }

    public override void Reset() => _position = 0;
}
