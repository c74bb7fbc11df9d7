using System;
using System.Diagnostics;
using System.IO;
using GalrozaOne.Log;
using GalrozaOne.Net.Http;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System.Runtime.CompilerServices;
using System.Threading;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9.Exceptions;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// This is how a file is streamed.<br />
/// It contains a reference to file information and a stream, where file content will be read from, or written to.
/// </summary>
public class EntryStream : Stream, IMimeType, IServiceProvider
{
    /// <summary>
    /// This is the stream that every read, write, seek and length call forwards to, through the
    /// virtual InnerStream property.
    /// </summary>
    private readonly Stream innerStream;

    private readonly EntryPath entryPath;
    private readonly DateTime version;
    private readonly EntryForkID forkID;
    private string mimeType;
    private readonly Type serializedType;

    /// <summary>
    /// Starts at one for the creator; each Reference() call adds one, and each Dispose removes one.
    /// </summary>
    private int referenceCount = 1;

    /// <summary>
    /// Occurs when disposing.
    /// </summary>
    public event EventHandler Disposing;

    /// <summary>
    /// Occurs when disposed.
    /// </summary>
    public event EventHandler Disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="EntryStream"/> class.
    /// </summary>
    /// <param name="innerStream">Stream of data.</param>
    /// <param name="entryPath">The entry path, eventually null if the stream is only.</param>
    /// <param name="version">The version.</param>
    /// <param name="forkID">The fork identifier.</param>
    /// <param name="mimeType">Content type.</param>
    /// <param name="serializedType">Type of the serialized content, previously known type.</param>
    public EntryStream(Stream innerStream, EntryPath entryPath, DateTime version, EntryForkID forkID = null, string mimeType = null, Type serializedType = null)
    {
        this.entryPath = entryPath;
        this.version = version;
        this.forkID = forkID ?? EntryForkID.MainData;
        // An explicit MIME type wins; otherwise it is taken from the inner stream when that stream
        // exposes IMimeType, and it may stay null.
        this.mimeType = mimeType ?? (innerStream as IMimeType)?.MimeType;
        this.serializedType = serializedType;
        this.innerStream = innerStream;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntryStream" /> class.
    /// </summary>
    /// <param name="stream">The stream.</param>
    protected EntryStream(EntryStream stream)
    {
        // Copies the state through the public and virtual members, so overrides on the source
        // stream (Version, InnerStream) decide the values that are copied. The reference count
        // starts again at one.
        entryPath = stream.EntryPath;
        version = stream.Version;
        forkID = stream.ForkID;
        mimeType = stream.MimeType;
        serializedType = stream.SerializedType;
        innerStream = stream.InnerStream;
    }

    /// <summary>
    /// Gets the inner stream.
    /// </summary>
    /// <value>
    /// The inner stream.
    /// </value>
    protected virtual Stream InnerStream => innerStream;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can read; otherwise, <c>false</c>.
    /// </value>
    public override bool CanRead => InnerStream.CanRead;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can seek; otherwise, <c>false</c>.
    /// </value>
    public override bool CanSeek => InnerStream.CanSeek;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can write; otherwise, <c>false</c>.
    /// </value>
    public override bool CanWrite => InnerStream.CanWrite;

    /// <summary>
    /// When overridden in a derived class, gets the length in bytes of the stream.
    /// </summary>
    /// <value>
    /// A long value representing the length of the stream in bytes.
    /// </value>
    /// <exception cref="T:System.NotSupportedException">A class derived from Stream does not support seeking.</exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
    public override long Length => InnerStream.Length;

    /// <summary>
    /// When overridden in a derived class, gets or sets the position within the current stream.
    /// </summary>
    /// <value>The position.</value>
    /// <value>The current position within the stream.</value>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking. </exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override long Position
    {
        [DebuggerStepThrough]
        get => InnerStream.Position;
        [DebuggerStepThrough]
        set => InnerStream.Position = value;
    }

    /// <summary>
    /// Gets the entry path.
    /// </summary>
    /// <value>
    /// The entry path.
    /// </value>
    public EntryPath EntryPath => entryPath;

    /// <summary>
    /// Gets the version when this was open.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public virtual DateTime Version => version;

    /// <summary>
    /// Gets the fork ID.
    /// </summary>
    /// <value>
    /// The fork ID.
    /// </value>
    public EntryForkID ForkID => forkID;

    /// <summary>
    /// Gets or sets the content type.<br />
    /// This value can be changed while writing to the stream,
    /// in which case, the change will be committed on stream dispose.
    /// </summary>
    /// <value>
    /// The content type.
    /// </value>
    /// <exception cref="System.InvalidOperationException">Is setting mime type while stream is not writable</exception>
    public string MimeType
    {
        [DebuggerStepThrough]
        get => mimeType;
        set
        {
            // The type can be changed only on a writable stream; per the summary, the change is
            // committed on dispose.
            if (!CanWrite) throw new InvalidOperationException();
            mimeType = value;
        }
    }

    /// <summary>
    /// Gets the object type when serialized.
    /// </summary>
    /// <value>
    /// The object type.
    /// </value>
    public Type SerializedType => serializedType;

    /// <summary>
    /// Adds a reference to this instance.
    /// </summary>
    /// <returns>This stream, which will need to be disposed once more.</returns>
    public EntryStream Reference()
    {
        // Interlocked keeps the count right when several threads share and release the stream.
        Interlocked.Increment(ref referenceCount);
        return this;
    }

    /// <summary>
    /// Releases un​managed and - optionally - managed resources.<br />
    /// <see cref="EntryStream" /> is first releasing managed resources (like sockets, etc.),
    /// finalizes (writes) the file into file system, then cleans other un​managed resources.
    /// </summary>
    /// <param name="disposing">
    /// true to release both managed and unmanaged resources;
    /// false to release only unmanaged resources.
    /// </param>
    protected sealed override void Dispose(bool disposing)
    {
        // Only the release that brings the count to zero runs the teardown; earlier releases
        // return without raising any event.
        if (Interlocked.Decrement(ref referenceCount) != 0) return;
        // Disposing is raised before the inner stream closes, so handlers can still reach it.
        EventUtility.Raise(Disposing, this);
        DisposeInnerStream();
        // Runs after the inner stream is disposed, so data is written into the file system only
        // once the stream is closed.
        FinalizeDispose();
        // Disposed is raised last, once finalization has finished.
        EventUtility.Raise(Disposed, this);
    }

    /// <summary>
    /// Disposes the inner stream - override this for specific behavior.
    /// </summary>
    protected virtual void DisposeInnerStream()
    {
        InnerStream.Dispose();
    }

    /// <summary>
    /// Finalizes the dispose - this is used to write data into FS.
    /// </summary>
    protected virtual void FinalizeDispose()
    {
    }

    /// <summary>
    /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
    /// </summary>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
    public override void Flush()
    {
        InnerStream.Flush();
    }

    /// <summary>
    /// When overridden in a derived class, sets the position within the current stream.
    /// </summary>
    /// <param name="offset">A byte offset relative to the origin parameter.</param>
    /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin" /> indicating the reference point used to obtain the new position.</param>
    /// <returns>
    /// The new position within the current stream.
    /// </returns>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking, such as if the stream is constructed from a pipe or console output. </exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override long Seek(long offset, SeekOrigin origin)
    {
        return InnerStream.Seek(offset, origin);
    }

    /// <summary>
    /// When overridden in a derived class, sets the length of the current stream.
    /// </summary>
    /// <param name="value">The desired length of the current stream in bytes.</param>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support both writing and seeking, such as if the stream is constructed from a pipe or console output. </exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override void SetLength(long value)
    {
        InnerStream.SetLength(value);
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
    /// <exception cref="T:System.ArgumentException">The sum of <paramref name="offset" /> and <paramref name="count" /> is larger than the buffer length.</exception>
    /// <exception cref="T:System.ArgumentNullException">
    ///   <paramref name="buffer" /> is null.</exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">
    ///   <paramref name="offset" /> or <paramref name="count" /> is negative.</exception>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support reading.</exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
    public override int Read(byte[] buffer, int offset, int count)
    {
        var bytesRead = 0;
        // The start position is saved so a failed read can rewind and try again; a stream that
        // cannot seek gets no retry.
        var pos = CanSeek ? (long?)Position : null;
        for (var retry = 0; ;)
        {
            try
            {
                bytesRead = InnerStream.Read(buffer, offset, count);
                break;
            }
            catch (IOException e)
            {
                // At most two retries, three attempts in all. The waits are 5 s, then 10 s (retry
                // times 5).
                if (pos != null && ++retry < 3)
                {
                    Fiber.Sleep((retry * 5).Seconds());
                    // Rewinds to the start position, so bytes that a failed attempt may have used
                    // are read again.
                    Position = pos.Value;
                    continue;
                }
                // The final failure, or any failure on a stream that cannot seek, is wrapped with
                // the entry path. Exceptions other than IOException pass through unwrapped.
                throw new FileSystem9EntryException("I/O exception on file read", EntryPath, e, Event9.FilesystemFileErrorTechnicalIo);
            }
        }
        return bytesRead;
    }

    /// <summary>
    /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
    /// </summary>
    /// <param name="buffer">An array of bytes. This method copies <paramref name="count" /> bytes from <paramref name="buffer" /> to the current stream.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin copying bytes to the current stream.</param>
    /// <param name="count">The number of bytes to be written to the current stream.</param>
    /// <exception cref="T:System.ArgumentException">The sum of <paramref name="offset" /> and <paramref name="count" /> is greater than the buffer length.</exception>
    /// <exception cref="T:System.ArgumentNullException">
    ///   <paramref name="buffer" /> is null.</exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">
    ///   <paramref name="offset" /> or <paramref name="count" /> is negative.</exception>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support writing.</exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
    public override void Write(byte[] buffer, int offset, int count)
    {
        // Writes are never retried, because a partial write cannot be safely replayed here; I/O
        // errors are only wrapped with the entry path.
        try
        {
            InnerStream.Write(buffer, offset, count);
        }
        catch (IOException e)
        {
            throw new FileSystem9EntryException("I/O exception on file write", EntryPath, e, Event9.FilesystemFileErrorTechnicalIo);
        }
    }

    /// <summary>
    /// Returns service object of the given type.
    /// </summary>
    /// <param name="serviceType">An object that specifies the type of service object to get.</param>
    /// <returns>A service object of type <paramref name="serviceType" />.
    /// -or-
    /// null if there is no service object of type <paramref name="serviceType" />.
    /// </returns>
    public object GetService(Type serviceType)
    {
        // Service lookups are handed to the inner stream, so callers can reach capabilities of the
        // wrapped stream.
        return InnerStream.AsService(serviceType);
    }
}
