using System;
using System.IO;
using System.Threading;

namespace GalrozaOne.IO;

/// <summary>
/// A stream whose reads and writes wait as long as the <see cref="IBandwidthScheduler"/> tells, and are counted by it.
/// The inner stream stays its owner's (it is not disposed with this one).
/// </summary>
public class BandwidthStream : Stream
{
    private readonly Stream _innerStream;
    private readonly IBandwidthScheduler _bandwidthScheduler;

    public BandwidthStream(Stream innerStream, IBandwidthScheduler bandwidthScheduler)
    {
        _innerStream = innerStream;
        _bandwidthScheduler = bandwidthScheduler;
    }

    public override bool CanRead => _innerStream.CanRead;
    public override bool CanSeek => _innerStream.CanSeek;
    public override bool CanWrite => _innerStream.CanWrite;
    public override long Length => _innerStream.Length;

    public override long Position
    {
        get => _innerStream.Position;
        set => _innerStream.Position = value;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        Wait(count);
        var read = _innerStream.Read(buffer, offset, count);
        _bandwidthScheduler.Push(read);
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        Wait(count);
        _innerStream.Write(buffer, offset, count);
        _bandwidthScheduler.Push(count);
    }

    private void Wait(int count)
    {
        var delay = _bandwidthScheduler.GetDelay(count);
        if (delay > TimeSpan.Zero)
            Thread.Sleep(delay);
    }

    public override void Flush() => _innerStream.Flush();
    public override long Seek(long offset, SeekOrigin origin) => _innerStream.Seek(offset, origin);
    public override void SetLength(long value) => _innerStream.SetLength(value);
}
