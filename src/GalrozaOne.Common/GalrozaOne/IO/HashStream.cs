using System.IO;
using System.Security.Cryptography;

namespace GalrozaOne.IO;
/// <summary>
/// Computes hash on a stream
/// </summary>
public class HashStream : WrapperStream
{
    /// <summary>
    /// Every byte that goes through Read or Write is added to this hash, in the order it passes.
    /// </summary>
    private readonly HashAlgorithm _hashAlgorithm;
    /// <summary>
    /// The caller owns this buffer; on dispose it receives the final hash, so it must be at least
    /// as long as the algorithm's hash size.
    /// </summary>
    private readonly byte[] _hashBuffer;

    /// <summary>
    /// Creates an instance if <see cref="HashStream"/>
    /// </summary>
    /// <param name="backgroundStream">The background stream.</param>
    /// <param name="hashAlgorithm">The hash algorithm.</param>
    public HashStream(Stream backgroundStream, HashAlgorithm hashAlgorithm, byte[] hashBuffer)
        : base(backgroundStream)
    {
        _hashAlgorithm = hashAlgorithm;
        _hashBuffer = hashBuffer;
    }

    /// <summary>
    /// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
    /// </summary>
    /// <param name="buffer">An array of bytes. This method copies <paramref name="count" /> bytes from <paramref name="buffer" /> to the current stream.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin copying bytes to the current stream.</param>
    /// <param name="count">The number of bytes to be written to the current stream.</param>
    public override void Write(byte[] buffer, int offset, int count)
    {
        // The bytes are hashed before they are forwarded, so the hash includes data even when the
        // inner write then throws.
        _hashAlgorithm.TransformBlock(buffer, offset, count, null!, 0);
        base.Write(buffer, offset, count);
    }

    /// <summary>
    /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
    /// </summary>
    /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset" /> and (<paramref name="offset" /> + <paramref name="count" /> - 1) replaced by the bytes read from the current source.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin storing the data read from the current stream.</param>
    /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
    /// <returns>
    /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
    /// </returns>
    public override int Read(byte[] buffer, int offset, int count)
    {
        var read = base.Read(buffer, offset, count);
        // Only the bytes actually read are hashed; a zero-byte read at end of stream adds nothing.
        _hashAlgorithm.TransformBlock(buffer, offset, read, null!, 0);
        return read;
    }

    /// <summary>
    /// Gets an empty array.
    /// </summary>
    private static byte[] GetEmptyArray()
    {
        // Lazily cached zero-length array, used as the input to the final block.
        return empty ?? (empty = Array.Empty<byte>());
    }
    private static byte[]? empty;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
    /// </summary>
    public override bool CanSeek => false;

    /// <summary>
    /// <para>
    /// When overridden in a derived class, sets the position within the current stream.
    /// </para>
    /// <para>
    /// Not supported.
    /// </para>
    /// </summary>
    /// <param name="offset">A byte offset relative to the <paramref name="origin" /> parameter.</param>
    /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin" /> indicating the reference point used to obtain the new position.</param>
    /// <returns>
    /// The new position within the current stream.
    /// </returns>
    public override long Seek(long offset, SeekOrigin origin) => throw new InvalidOperationException();

    /// <summary>
    /// <para>
    /// When overridden in a derived class, gets or sets the position within the current stream.
    /// </para>
    /// <para>
    /// Not supported.
    /// </para>
    /// </summary>
    /// <returns>
    /// The current position within the stream.
    /// </returns>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking. </exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override long Position { get { return base.Position; } set { throw new InvalidOperationException(); } }

    /// <summary>
    /// <para>
    /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and optionally releases the managed resources.
    /// </para>
    /// <para>
    /// Finalizes the hash and copies it to the hash buffer.
    /// </para>
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        // The final block and the copy into the buffer run only on an explicit dispose, and
        // base.Dispose is not called, so this method never disposes the wrapped stream.
        if (disposing)
        {
            _hashAlgorithm.TransformFinalBlock(GetEmptyArray(), 0, 0);
            // After TransformFinalBlock the Hash property is set. Disposing a second time would
            // finalize the algorithm again.
            _hashAlgorithm.Hash!.CopyTo(_hashBuffer, 0);
        }
    }
}
