// Stand-in for the QuickLZ library's compression stream (not served by a package registry): a
// write-only stream that cuts what it is given into chunks and writes each as one QuickLZ packet.
namespace QuickLZ;

public static class QuickLZCompressionStreamFactory
{
    /// <summary>Compression stream writing packets of at most chunkSize input bytes to the target (closed with it).</summary>
    public static Stream Create(Stream target, int chunkSize) => new QuickLZCompressionStream(target, chunkSize);
}

/// <summary>
/// Writes QuickLZ packets; the last (short) packet is written by Flush or Dispose.
/// </summary>
public sealed class QuickLZCompressionStream : Stream
{
    private readonly Stream _target;
    private readonly byte[] _chunk;
    private int _count;
    private long _position;
    private bool _disposed;

    public QuickLZCompressionStream(Stream target, int chunkSize)
    {
        _target = target ?? throw new ArgumentNullException(nameof(target));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(chunkSize);
        _chunk = new byte[chunkSize];
    }

    public override bool CanRead => false;
    public override bool CanSeek => false;
    public override bool CanWrite => !_disposed;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => _position; set => throw new NotSupportedException(); }

    public override void Write(byte[] buffer, int offset, int count) => Write(buffer.AsSpan(offset, count));

    public override void Write(ReadOnlySpan<byte> buffer)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        while (buffer.Length > 0)
        {
            var n = Math.Min(buffer.Length, _chunk.Length - _count);
            buffer[..n].CopyTo(_chunk.AsSpan(_count));
            _count += n;
            _position += n;
            buffer = buffer[n..];
            if (_count == _chunk.Length)
                WritePacket();
        }
    }

    private void WritePacket()
    {
        if (_count == 0)
            return;
        _target.Write(QuickLZ.Compress(_chunk.AsSpan(0, _count)));
        _count = 0;
    }

    public override void Flush()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        WritePacket();
        _target.Flush();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_disposed)
        {
            WritePacket();
            _disposed = true;
            _target.Dispose();
        }
        base.Dispose(disposing);
    }

    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}
