namespace GalrozaOne.IO;

/// <summary>
/// A read-write, seekable scratch stream: kept in memory up to a size, then moved to a temporary file
/// that is deleted when the stream is closed.
/// </summary>
public class TemporaryStream : Stream
{
    private readonly long memoryLimit;
    private readonly string name;
    private Stream inner = new MemoryStream();

    /// <param name="memoryLimit">The size (bytes) above which data goes to a temporary file.</param>
    /// <param name="name">Part of the temporary file name, telling who uses it.</param>
    public TemporaryStream(long memoryLimit, string name)
    {
        this.memoryLimit = memoryLimit;
        this.name = name;
    }

    public override bool CanRead => true;

    public override bool CanSeek => true;

    public override bool CanWrite => true;

    public override long Length => inner.Length;

    public override long Position
    {
        get => inner.Position;
        set => inner.Position = value;
    }

    public override void Flush() => inner.Flush();

    public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);

    public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);

    public override void SetLength(long value)
    {
        SpillIfNeeded(value);
        inner.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        SpillIfNeeded(inner.Position + count);
        inner.Write(buffer, offset, count);
    }

    private void SpillIfNeeded(long requiredLength)
    {
        if (inner is not MemoryStream memoryStream || requiredLength <= memoryLimit)
            return;
        var path = Path.Combine(Path.GetTempPath(), $"{name}.{Guid.NewGuid():N}.tmp");
        var fileStream = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 1 << 16, FileOptions.DeleteOnClose);
        var position = memoryStream.Position;
        memoryStream.Position = 0;
        memoryStream.CopyTo(fileStream);
        fileStream.Position = position;
        memoryStream.Dispose();
        inner = fileStream;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            inner.Dispose();
        base.Dispose(disposing);
    }
}
