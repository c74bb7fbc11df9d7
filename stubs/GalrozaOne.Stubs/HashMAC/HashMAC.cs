// Stand-in for the HashMAC library's HashMAC (not served by a package registry): HMAC (RFC 2104) over
// any HashAlgorithm, with the hash's input block size given by the caller (SHA-3 and SHA-2 differ).
using System.Security.Cryptography;

namespace HashMAC;

/// <summary>
/// HMAC built on a given hash algorithm. The hash algorithm stays the caller's: it isn't disposed here.
/// </summary>
public class HashMAC : HashAlgorithm
{
    private readonly HashAlgorithm _hash;
    private readonly byte[] _innerPad;
    private readonly byte[] _outerPad;
    private bool _started;

    public HashMAC(byte[] key, HashAlgorithm hashAlgorithm, int blockSize)
    {
        ArgumentNullException.ThrowIfNull(key);
        _hash = hashAlgorithm ?? throw new ArgumentNullException(nameof(hashAlgorithm));
        if (blockSize <= 0)
            throw new ArgumentOutOfRangeException(nameof(blockSize));
        HashSizeValue = hashAlgorithm.HashSize;
        // A key longer than the block is hashed first; the key is then zero-padded to the block size.
        if (key.Length > blockSize)
        {
            _hash.Initialize();
            key = _hash.ComputeHash(key);
        }
        _innerPad = new byte[blockSize];
        _outerPad = new byte[blockSize];
        for (var i = 0; i < blockSize; i++)
        {
            var k = i < key.Length ? key[i] : (byte)0;
            _innerPad[i] = (byte)(k ^ 0x36);
            _outerPad[i] = (byte)(k ^ 0x5c);
        }
    }

    /// <summary>Creates the HMAC of the hash algorithm with the key.</summary>
    public static HashMAC Create(byte[] key, HashAlgorithm hashAlgorithm, int blockSize) => new(key, hashAlgorithm, blockSize);

    public override void Initialize()
    {
        _hash.Initialize();
        _started = false;
    }

    private void Start()
    {
        if (_started)
            return;
        _hash.Initialize();
        _hash.TransformBlock(_innerPad, 0, _innerPad.Length, null, 0);
        _started = true;
    }

    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
        Start();
        _hash.TransformBlock(array, ibStart, cbSize, null, 0);
    }

    protected override byte[] HashFinal()
    {
        Start();
        _hash.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        var inner = _hash.Hash!;
        _hash.Initialize();
        _hash.TransformBlock(_outerPad, 0, _outerPad.Length, null, 0);
        _hash.TransformFinalBlock(inner, 0, inner.Length);
        var result = _hash.Hash!;
        _started = false;
        return result;
    }
}
