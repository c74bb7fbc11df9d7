using System.IO;

namespace GalrozaOne.IO;
/// <summary>
/// Lazy creation of streams. Useful when stream can't create file for now.
/// </summary>
public class LazyCreateStream : Stream
{
    /// <summary>
    /// Called at most once per instance, on the first operation that needs the real stream; after
    /// Dispose the next such call creates a new stream.
    /// </summary>
    private readonly Func<Stream> createStream;
    private Stream? stream;
    private readonly bool canRead;

    /// <summary>
    /// Initializes a new instance of the <see cref="LazyCreateStream"/> class.
    /// </summary>
    /// <param name="createStream">The function to create the real stream.</param>
    public LazyCreateStream(Func<Stream> createStream, bool canRead)
    {
        this.createStream = createStream;
        this.canRead = canRead;
    }

    /// <summary>
    /// Gets the real stream, creating it if not exists already.
    /// </summary>
    private Stream GetStream()
    {
        // There is no locking, so two threads making the first access at the same time could each
        // call the factory.
        return this.stream ?? (this.stream = this.createStream());
    }

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
    /// </summary>
    public override bool CanRead => this.canRead;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
    /// </summary>
    public override bool CanSeek => this.CanRead;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
    /// </summary>
    public override bool CanWrite => true; // in all cases we want to write, otherwise why creating?

    /// <summary>
    /// When overridden in a derived class, gets the length in bytes of the stream.
    /// </summary>
    public override long Length => GetStream().Length;

    /// <summary>
    /// When overridden in a derived class, gets or sets the position within the current stream.
    /// </summary>
    public override long Position { get { return this.stream?.Position ?? 0; } set { GetStream().Position = value; } }

    /// <summary>
    /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
    /// </summary>
    public override void Flush()
    {
        // Flushing before anything has been written does nothing and does not create the stream.
        if (this.stream == null)
            return;
        this.stream.Flush();
    }

    /// <summary>
    /// When overridden in a derived class, sets the position within the current stream.
    /// </summary>
    /// <param name="offset">A byte offset relative to the origin parameter.</param>
    /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
    /// <returns>
    /// The new position within the current stream.
    /// </returns>
    /// <exception cref="T:System.IO.IOException">
    /// An I/O error occurs.
    /// </exception>
    /// <exception cref="T:System.NotSupportedException">
    /// The stream does not support seeking, such as if the stream is constructed from a pipe or console output.
    /// </exception>
    /// <exception cref="T:System.ObjectDisposedException">
    /// Methods were called after the stream was closed.
    /// </exception>
    public override long Seek(long offset, SeekOrigin origin)
    {
        // Seeking before creation is a no-op that returns 0, so a seek issued early is lost once
        // the stream is created later.
        if (this.stream == null)
            return 0;
        return this.stream.Seek(offset, origin);
    }

    /// <summary>
    /// When overridden in a derived class, sets the length of the current stream.
    /// </summary>
    /// <param name="value">The desired length of the current stream in bytes.</param>
    public override void SetLength(long value)
    {
        GetStream().SetLength(value);
    }

    /// <summary>
    /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
    /// </summary>
    /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes read from the current source.</param>
    /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
    /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
    /// <returns>
    /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
    /// </returns>
    /// <exception cref="T:System.ArgumentException">
    /// The sum of <paramref name="offset"/> and <paramref name="count"/> is larger than the buffer length.
    /// </exception>
    /// <exception cref="T:System.ArgumentNullException">
    /// <paramref name="buffer"/> is null.
    /// </exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">
    /// <paramref name="offset"/> or <paramref name="count"/> is negative.
    /// </exception>
    /// <exception cref="T:System.IO.IOException">
    /// An I/O error occurs.
    /// </exception>
    /// <exception cref="T:System.NotSupportedException">
    /// The stream does not support reading.
    /// </exception>
    /// <exception cref="T:System.ObjectDisposedException">
    /// Methods were called after the stream was closed.
    /// </exception>
    public override int Read(byte[] buffer, int offset, int count)
    {
        // This throws InvalidOperationException where Stream callers normally expect
        // NotSupportedException.
        if (!CanRead)
            throw new InvalidOperationException();
        // Reading never creates the stream: before the first write or SetLength, it reports end of
        // stream.
        if (this.stream == null)
            return 0;
        return this.stream.Read(buffer, offset, count);
    }

    /// <summary>
    /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
    /// </summary>
    /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from buffer to the current stream.</param>
    /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
    /// <param name="count">The number of bytes to be written to the current stream.</param>
    /// <exception cref="T:System.ArgumentException">
    /// The sum of offset and count is greater than the buffer length.
    /// </exception>
    /// <exception cref="T:System.ArgumentNullException">
    /// buffer is null.
    /// </exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">
    /// offset or count is negative.
    /// </exception>
    /// <exception cref="T:System.IO.IOException">
    /// An I/O error occurs.
    /// </exception>
    /// <exception cref="T:System.NotSupportedException">
    /// The stream does not support writing.
    /// </exception>
    /// <exception cref="T:System.ObjectDisposedException">
    /// Methods were called after the stream was closed.
    /// </exception>
    public override void Write(byte[] buffer, int offset, int count)
    {
        // The first write creates the real stream, so a file-backed factory is not run until there
        // is data to write.
        GetStream().Write(buffer, offset, count);
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream"/> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Clearing the field lets a later access call the factory again, instead of leaving a
            // disposed stream in place.
            this.stream?.Dispose();
            this.stream = null;
        }
    }
}
