using System.IO;

namespace GalrozaOne.Http.IO;

/// <summary>
/// End of a writer chain: what is written goes to the stream added after it, and reading reads that stream back
/// (used to buffer a message body before its headers are complete).
/// </summary>
internal class NetworkStream : Stream
{
    private Stream? _after;

    public NetworkStream()
    {
    }

    public NetworkStream(Stream after) => _after = after;

    /// <summary>
    /// Sets the stream that receives what is written here.
    /// </summary>
    public void AddStreamAfter(Stream stream) => _after = stream;

    private Stream After => _after ?? throw new InvalidOperationException("No stream after this one");

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => After.Length;

    public override long Position
    {
        get => After.Position;
        set => After.Position = value;
    }

    public override void Flush() => After.Flush();

    /// <summary>
    /// Flushes everything written so far, and brings a buffered stream back to its start for reading.
    /// </summary>
    public void FinalFlush()
    {
        After.Flush();
        var inner = After is RetainingStream retainingStream ? retainingStream.InnerStream : After;
        if (inner is MemoryStream { CanSeek: true } memoryStream)
            memoryStream.Position = 0;
    }

    public void CopyTo(Stream destination, Action<long>? progress)
    {
        var buffer = new byte[1 << 16];
        long total = 0;
        int read;
        while ((read = Read(buffer, 0, buffer.Length)) > 0)
        {
            destination.Write(buffer, 0, read);
            total += read;
            progress?.Invoke(total);
        }
        destination.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count) => After.Read(buffer, offset, count);
    public override void Write(byte[] buffer, int offset, int count) => After.Write(buffer, offset, count);
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}
