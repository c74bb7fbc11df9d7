// Stand-in for BlowfishNET's cipher transform (Blowfish cipher, not served by a package registry):
// the Blowfish block function and key schedule as publicly specified, its initial P-array and S-boxes
// being the hexadecimal digits of pi's fractional part, computed here once; ECB and CBC chaining and
// the SymmetricAlgorithm paddings.
using System.Numerics;
using System.Security.Cryptography;

namespace BlowfishNET;

/// <summary>
/// Encrypts or decrypts with Blowfish.
/// </summary>
public sealed class BlowfishTransform : ICryptoTransform
{
    private const int BlockBytes = 8;
    private readonly bool _encrypt;
    private readonly CipherMode _mode;
    private readonly PaddingMode _padding;
    private readonly uint[] _p = new uint[18];
    private readonly uint[] _s = new uint[4 * 256];
    private readonly byte[] _chain = new byte[BlockBytes];
    private readonly byte[] _iv = new byte[BlockBytes];
    // Decrypting with padding keeps the last block back until the final call, where the padding is removed.
    private byte[]? _heldBack;

    public BlowfishTransform(bool encrypt, byte[] key, byte[]? iv, CipherMode mode, PaddingMode padding)
    {
        if (key == null || key.Length < 4 || key.Length > 56)
            throw new CryptographicException("Blowfish keys are 4 to 56 bytes long");
        if (mode != CipherMode.ECB && mode != CipherMode.CBC)
            throw new CryptographicException($"Cipher mode {mode} is not supported with Blowfish");
        if (mode == CipherMode.CBC)
        {
            if (iv == null || iv.Length < BlockBytes)
                throw new CryptographicException("CBC mode needs an 8-byte IV");
            Array.Copy(iv, _iv, BlockBytes);
        }
        _encrypt = encrypt;
        _mode = mode;
        _padding = padding;
        Array.Copy(_iv, _chain, BlockBytes);
        SetKey(key);
    }

    public int InputBlockSize => BlockBytes;
    public int OutputBlockSize => BlockBytes;
    public bool CanTransformMultipleBlocks => true;
    public bool CanReuseTransform => true;

    #region Blowfish

    private static uint[]? _piWords;

    /// <summary>
    /// The first 18 + 1024 32-bit words of pi's fractional part (3.243F6A88...), which fill P then S.
    /// </summary>
    private static uint[] PiWords
    {
        get
        {
            if (_piWords != null)
                return _piWords;
            const int words = 18 + 4 * 256;
            const int bits = words * 32 + 64;
            // pi = 16 atan(1/5) - 4 atan(1/239) (Machin), in fixed point with 'bits' fraction bits
            var pi = 16 * ArcTanInverse(5, bits) - 4 * ArcTanInverse(239, bits);
            var fraction = pi & ((BigInteger.One << bits) - 1);
            var result = new uint[words];
            for (var i = 0; i < words; i++)
                result[i] = (uint)((fraction >> (bits - 32 * (i + 1))) & uint.MaxValue);
            return _piWords = result;
        }
    }

    private static BigInteger ArcTanInverse(int x, int bits)
    {
        // atan(1/x) = sum (-1)^k / ((2k+1) x^(2k+1)), with 32 guard bits
        var one = BigInteger.One << (bits + 32);
        var power = one / x;
        var x2 = x * x;
        var sum = BigInteger.Zero;
        for (var k = 0; !power.IsZero; k++)
        {
            var term = power / (2 * k + 1);
            sum += (k & 1) == 0 ? term : -term;
            power /= x2;
        }
        return sum >> 32;
    }

    private void SetKey(byte[] key)
    {
        var pi = PiWords;
        Array.Copy(pi, 0, _p, 0, 18);
        Array.Copy(pi, 18, _s, 0, _s.Length);
        var k = 0;
        for (var i = 0; i < 18; i++)
        {
            uint word = 0;
            for (var j = 0; j < 4; j++)
                word = (word << 8) | key[k++ % key.Length];
            _p[i] ^= word;
        }
        uint l = 0, r = 0;
        for (var i = 0; i < 18; i += 2)
        {
            EncryptBlock(ref l, ref r);
            _p[i] = l;
            _p[i + 1] = r;
        }
        for (var i = 0; i < _s.Length; i += 2)
        {
            EncryptBlock(ref l, ref r);
            _s[i] = l;
            _s[i + 1] = r;
        }
    }

    private uint F(uint x) => ((_s[x >> 24] + _s[256 + ((x >> 16) & 0xff)]) ^ _s[512 + ((x >> 8) & 0xff)]) + _s[768 + (x & 0xff)];

    private void EncryptBlock(ref uint l, ref uint r)
    {
        for (var i = 0; i < 16; i++)
        {
            l ^= _p[i];
            r ^= F(l);
            (l, r) = (r, l);
        }
        (l, r) = (r, l);
        r ^= _p[16];
        l ^= _p[17];
    }

    private void DecryptBlock(ref uint l, ref uint r)
    {
        for (var i = 17; i > 1; i--)
        {
            l ^= _p[i];
            r ^= F(l);
            (l, r) = (r, l);
        }
        (l, r) = (r, l);
        r ^= _p[1];
        l ^= _p[0];
    }

    #endregion

    private void ProcessBlock(ReadOnlySpan<byte> input, Span<byte> output)
    {
        Span<byte> block = stackalloc byte[BlockBytes];
        input[..BlockBytes].CopyTo(block);
        if (_encrypt && _mode == CipherMode.CBC)
            for (var i = 0; i < BlockBytes; i++)
                block[i] ^= _chain[i];
        var l = (uint)(block[0] << 24 | block[1] << 16 | block[2] << 8 | block[3]);
        var r = (uint)(block[4] << 24 | block[5] << 16 | block[6] << 8 | block[7]);
        if (_encrypt)
            EncryptBlock(ref l, ref r);
        else
            DecryptBlock(ref l, ref r);
        block[0] = (byte)(l >> 24); block[1] = (byte)(l >> 16); block[2] = (byte)(l >> 8); block[3] = (byte)l;
        block[4] = (byte)(r >> 24); block[5] = (byte)(r >> 16); block[6] = (byte)(r >> 8); block[7] = (byte)r;
        if (!_encrypt && _mode == CipherMode.CBC)
        {
            for (var i = 0; i < BlockBytes; i++)
                block[i] ^= _chain[i];
            input[..BlockBytes].CopyTo(_chain);
        }
        else if (_encrypt && _mode == CipherMode.CBC)
            block.CopyTo(_chain);
        block.CopyTo(output);
    }

    private int ProcessBlocks(byte[] input, int offset, int count, byte[] output, int outputOffset)
    {
        for (var i = 0; i < count; i += BlockBytes)
            ProcessBlock(input.AsSpan(offset + i, BlockBytes), output.AsSpan(outputOffset + i, BlockBytes));
        return count;
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
        if (inputCount % BlockBytes != 0)
            throw new CryptographicException("Input is not a whole number of blocks");
        if (_encrypt || !HasPadding)
            return ProcessBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
        // Decrypting with padding: the last block of this call is held back, the one held back before goes out first.
        var written = 0;
        if (_heldBack != null && inputCount > 0)
        {
            Array.Copy(_heldBack, 0, outputBuffer, outputOffset, BlockBytes);
            written = BlockBytes;
            _heldBack = null;
        }
        if (inputCount == 0)
            return written;
        written += ProcessBlocks(inputBuffer, inputOffset, inputCount - BlockBytes, outputBuffer, outputOffset + written);
        _heldBack = new byte[BlockBytes];
        ProcessBlock(inputBuffer.AsSpan(inputOffset + inputCount - BlockBytes, BlockBytes), _heldBack);
        return written;
    }

    private bool HasPadding => _padding is not (PaddingMode.None or PaddingMode.Zeros);

    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        try
        {
            return _encrypt ? EncryptFinal(inputBuffer, inputOffset, inputCount) : DecryptFinal(inputBuffer, inputOffset, inputCount);
        }
        finally
        {
            // Ready for the next message with the same key
            Array.Copy(_iv, _chain, BlockBytes);
            _heldBack = null;
        }
    }

    private byte[] EncryptFinal(byte[] input, int offset, int count)
    {
        var padLength = _padding switch
        {
            PaddingMode.None => count % BlockBytes == 0 ? 0 : throw new CryptographicException("Input is not a whole number of blocks and padding is None"),
            PaddingMode.Zeros => (BlockBytes - count % BlockBytes) % BlockBytes,
            _ => BlockBytes - count % BlockBytes
        };
        var data = new byte[count + padLength];
        Array.Copy(input, offset, data, 0, count);
        switch (_padding)
        {
            case PaddingMode.PKCS7:
                data.AsSpan(count).Fill((byte)padLength);
                break;
            case PaddingMode.ANSIX923:
                data[^1] = (byte)padLength;
                break;
            case PaddingMode.ISO10126:
                RandomNumberGenerator.Fill(data.AsSpan(count, padLength - 1));
                data[^1] = (byte)padLength;
                break;
        }
        ProcessBlocks(data, 0, data.Length, data, 0);
        return data;
    }

    private byte[] DecryptFinal(byte[] input, int offset, int count)
    {
        if (count % BlockBytes != 0)
            throw new CryptographicException("Input is not a whole number of blocks");
        var held = _heldBack?.Length ?? 0;
        var data = new byte[held + count];
        if (_heldBack != null)
            Array.Copy(_heldBack, data, held);
        ProcessBlocks(input, offset, count, data, held);
        if (!HasPadding)
            return data;
        if (data.Length == 0)
            throw new CryptographicException("Padding is missing");
        var padLength = data[^1];
        if (padLength == 0 || padLength > BlockBytes || padLength > data.Length)
            throw new CryptographicException("Padding is invalid");
        if (_padding == PaddingMode.PKCS7 && data.AsSpan(data.Length - padLength).ContainsAnyExcept(padLength))
            throw new CryptographicException("Padding is invalid");
        if (_padding == PaddingMode.ANSIX923 && data.AsSpan(data.Length - padLength, padLength - 1).ContainsAnyExcept((byte)0))
            throw new CryptographicException("Padding is invalid");
        return data[..^padLength];
    }

    public void Dispose()
    {
        Array.Clear(_p);
        Array.Clear(_s);
    }
}
