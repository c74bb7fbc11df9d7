// Stand-in for the QuickLZ library's decompression stream (not served by a package registry): a
// read-only stream over a sequence of QuickLZ packets, each decompressed when reached.
namespace QuickLZ;

public sealed class QuickLZDecompressionStream : Stream
{
    private readonly Stream _source;
    private byte[] _chunk = Array.Empty<byte>();
    private int _chunkPosition;
    private long _position;

    public QuickLZDecompressionStream(Stream source) => _source = source ?? throw new ArgumentNullException(nameof(source));

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => _position; set => throw new NotSupportedException(); }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer)
    {
        while (_chunkPosition == _chunk.Length)
            if (!ReadPacket())
                return 0;
        var n = Math.Min(buffer.Length, _chunk.Length - _chunkPosition);
        _chunk.AsSpan(_chunkPosition, n).CopyTo(buffer);
        _chunkPosition += n;
        _position += n;
        return n;
    }

    private bool ReadPacket()
    {
        var first = _source.ReadByte();
        if (first < 0)
            return false;
        var headerLength = (first & 2) != 0 ? QuickLZ.HeaderLength : 3;
        var header = new byte[headerLength];
        header[0] = (byte)first;
        _source.ReadExactly(header, 1, headerLength - 1);
        var total = QuickLZ.SizeCompressed(header);
        if (total < headerLength)
            throw new InvalidDataException("QuickLZ packet header is damaged");
        var packet = new byte[total];
        header.CopyTo(packet, 0);
        _source.ReadExactly(packet, headerLength, total - headerLength);
        _chunk = QuickLZ.Decompress(packet);
        _chunkPosition = 0;
        return true;
    }

    public override void Flush()
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _source.Dispose();
        base.Dispose(disposing);
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
