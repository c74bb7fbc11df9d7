/*
 * Hands BitCursor one byte per call from a copy of the span, returning null once size bytes are
 * served.
 */
using System;
using GalrozaOne.Utility;
sealed class SpanByteCursor : BitCursor
{
    private readonly byte[] _data;
    private readonly int _size;
    private int _position;
    public SpanByteCursor(ReadOnlySpan<byte> data, int size)
    {
        _data = data.ToArray();
        _size = size;
    }
protected override byte? ReadNextByte()
{
    if (_position >= _size)
        return null;
    var index = _position++;
        // Positions past the data but below size read as zero: 2 bytes with size 4 give b0, b1, 0,
        // 0.
        if (index >= _data.Length)
            return 0;
        return _data[index];
}
}
