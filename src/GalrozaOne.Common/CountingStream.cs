/*
 * Forwards reads and writes to a wrapped stream and keeps one running byte total for both
 * directions, returned by GetPosition.
 */
using System.IO;
using GalrozaOne.Utility;

/// <summary>
/// Wraps a stream and counts the bytes read and written
/// </summary>
internal sealed class CountingStream
{
    private readonly Stream _stream;
    /// <summary>
    /// Starts at zero wherever the wrapped stream begins, and counts reads and writes together.
    /// </summary>
    private long _position;

    public CountingStream(Stream stream)
    {
        _stream = stream;
    }

    public long GetPosition()
    {
        return _position;
    }

    private void SetPosition(long position)
    {
        _position = position;
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        var read = _stream.ReadAll(buffer, offset, count);
        // The count grows by what ReadAll reports, not by the requested count.
        SetPosition(GetPosition() + read);
        return read;
    }

    public int ReadByte()
    {
        var b = _stream.ReadByte();
        // A -1 result marks end of stream, so only an actual byte advances the count.
        if (b != -1)
            SetPosition(GetPosition() + 1);
        return b;
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        _stream.Write(buffer, offset, count);
        // Write returns nothing, so the requested count is added; if Write throws, the count is
        // left as it was.
        SetPosition(GetPosition() + count);
    }

    public void WriteByte(byte value)
    {
        _stream.WriteByte(value);
        SetPosition(GetPosition() + 1);
    }
}
