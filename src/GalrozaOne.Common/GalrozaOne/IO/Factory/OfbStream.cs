using System;
using System.IO;
using System.Security.Cryptography;

namespace GalrozaOne.IO.Factory;

/// <summary>
/// OFB (output feedback) cipher stream, built over a CBC encryptor without padding:
/// encrypting zero blocks in CBC chains each output block into the next, which gives the OFB keystream.
/// The keystream is XORed with the data, the same way to encrypt (write) and decrypt (read).
/// </summary>
public sealed class OfbStream : Stream
{
    private readonly Stream _target;
    private readonly ICryptoTransform _cbcEncryptor;
    private readonly CryptoStreamMode _mode;
    private readonly byte[] _zeroBlock;
    private readonly byte[] _keystream;
    private int _keystreamOffset;
    private long _position;

    /// <summary>
    /// Initializes a new instance of the <see cref="OfbStream"/> class.
    /// </summary>
    /// <param name="target">The target stream.</param>
    /// <param name="cbcEncryptor">A CBC encryptor with no padding (its IV is the OFB IV).</param>
    /// <param name="mode">Write to encrypt into the target, read to decrypt from it.</param>
    public OfbStream(Stream target, ICryptoTransform cbcEncryptor, CryptoStreamMode mode)
    {
        _target = target;
        _cbcEncryptor = cbcEncryptor;
        _mode = mode;
        _zeroBlock = new byte[cbcEncryptor.OutputBlockSize];
        _keystream = new byte[cbcEncryptor.OutputBlockSize];
        _keystreamOffset = _keystream.Length;
    }

    private void Transform(Span<byte> data)
    {
        for (var i = 0; i < data.Length; i++)
        {
            if (_keystreamOffset == _keystream.Length)
            {
                _cbcEncryptor.TransformBlock(_zeroBlock, 0, _zeroBlock.Length, _keystream, 0);
                _keystreamOffset = 0;
            }
            data[i] ^= _keystream[_keystreamOffset++];
        }
    }

    public override bool CanRead => _mode == CryptoStreamMode.Read;

    public override bool CanSeek => false;

    public override bool CanWrite => _mode == CryptoStreamMode.Write;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => _position;
        set => throw new NotSupportedException();
    }

    public override void Flush()
    {
        if (CanWrite)
            _target.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (!CanRead)
            throw new NotSupportedException();
        var read = _target.Read(buffer, offset, count);
        Transform(buffer.AsSpan(offset, read));
        _position += read;
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (!CanWrite)
            throw new NotSupportedException();
        var data = buffer.AsSpan(offset, count).ToArray();
        Transform(data);
        _target.Write(data, 0, data.Length);
        _position += count;
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _target.Dispose();
            _cbcEncryptor.Dispose();
        }
        base.Dispose(disposing);
    }
}
