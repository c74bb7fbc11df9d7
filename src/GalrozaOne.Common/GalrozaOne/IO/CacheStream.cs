using System.IO;

namespace GalrozaOne.IO;

/// <summary>
/// Gets a buffer of variable length
/// </summary>
public class CacheStream : WrapperStream
{
    /// <summary>
    ///  The length of the buffers returned by <see cref="GetBuffer" />
    /// </summary>
    private readonly int _bufferLength;
    /// <summary>
    /// Current buffer
    /// </summary>
    private byte[]? _buffer;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="CacheStream"/> class.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="bufferLength">The length for buffers.</param>
    protected CacheStream(Stream stream, int bufferLength)
        : base(stream)
    {
        // The buffer itself is created on first use, not here, so a stream that never asks for a
        // buffer never allocates one.
        _bufferLength = bufferLength;
    }

    /// <summary>
    /// Gets the length of the buffer.
    /// </summary>
    public int BufferLength => _bufferLength;

    /// <summary>
    /// Gets the buffer.
    /// </summary>
    /// <returns>Buffer</returns>
    protected byte[] GetBuffer() => _buffer ?? (_buffer = new byte[BufferLength]);

    /// When overridden in a derived class, sets the position within the current stream.
    /// <param name="offset">A byte offset relative to the <paramref name="origin" /> parameter.</param>
    /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin" /> indicating the reference point used to obtain the new position.</param>
    /// <returns>The new position within the current stream.</returns>
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking, such as if the stream is constructed from a pipe or console output. </exception>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();

    /// <summary>
    /// Gets or sets the position within the current stream.
    /// </summary>
    /// <returns>
    /// The current position within the stream.
    /// </returns>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking. </exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override long Position
    {
        // This wrapper does not track position, so reading or setting it always throws.
        get => throw new System.NotSupportedException();
        set => throw new System.NotSupportedException();
    }
}
