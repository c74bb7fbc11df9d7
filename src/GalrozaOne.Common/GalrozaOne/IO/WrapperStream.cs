using GalrozaOne.Reflection;
using System;
using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Wraps another stream.
    /// </summary>
    /// <seealso cref="System.IO.Stream" />
    /// <seealso cref="System.IServiceProvider" />
    public class WrapperStream : Stream, IServiceProvider
    {
        /// <summary>
        /// The background stream
        /// </summary>
        protected Stream BackgroundStream;

        /// <summary>
        /// The service provider
        /// </summary>
        protected readonly ServiceProvider ServiceProvider = new ServiceProvider();

        /// <summary>
        /// Initializes a new instance of the <see cref="WrapperStream"/> class.
        /// </summary>
        /// <param name="backgroundStream">The background stream.</param>
        public WrapperStream(Stream backgroundStream)
        {
            // backgroundStream must be non-null for every member except Dispose. No check is made
            // here, so a null fails at first use.
            BackgroundStream = backgroundStream;
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
            // Every Stream member forwards unchanged, so capabilities, length, position and
            // timeouts are exactly those of BackgroundStream.
            BackgroundStream.Flush();
        }

        /// <summary>
        /// When overridden in a derived class, sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the <paramref name="origin" /> parameter.</param>
        /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin" /> indicating the reference point used to obtain the new position.</param>
        /// <returns>
        /// The new position within the current stream.
        /// </returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return BackgroundStream.Seek(offset, origin);
        }

        /// <summary>
        /// When overridden in a derived class, sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value)
        {
            BackgroundStream.SetLength(value);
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
            // Stream's span and async overloads are not overridden here; their base
            // implementations route through these array overloads.
            return BackgroundStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies <paramref name="count" /> bytes from <paramref name="buffer" /> to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            BackgroundStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the stream supports reading; otherwise, <see langword="false" />.
        /// </value>
        public override bool CanRead => BackgroundStream.CanRead;

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the stream supports seeking; otherwise, <see langword="false" />.
        /// </value>
        public override bool CanSeek => BackgroundStream.CanSeek;

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the stream supports writing; otherwise, <see langword="false" />.
        /// </value>
        public override bool CanWrite => BackgroundStream.CanWrite;

        /// <summary>
        /// When overridden in a derived class, gets the length in bytes of the stream.
        /// </summary>
        /// <value>
        /// A long value representing the length of the stream in bytes.
        /// </value>
        /// <exception cref="T:System.NotSupportedException">A class derived from Stream does not support seeking.</exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
        public override long Length => BackgroundStream.Length;

        /// <summary>
        /// When overridden in a derived class, gets or sets the position within the current stream.
        /// </summary>
        /// <value>The position within the current stream.</value>
        public override long Position
        {
            get => BackgroundStream.Position;
            set => BackgroundStream.Position = value;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing the wrapper also disposes the wrapped stream, so the wrapper owns it. The
            // null check covers derived classes that clear the protected, writable
            // BackgroundStream.
            if (disposing)
            {
                BackgroundStream?.Dispose();
            }
        }

        /// <summary>
        /// Gets a value, in miliseconds, that determines how long the stream will attempt to read before timing out.
        /// </summary>
        /// <returns>A value, in miliseconds, that determines how long the stream will attempt to read before timing out.</returns>
        public override int ReadTimeout
        {
            get => BackgroundStream.ReadTimeout;
            // A wrapped stream whose CanTimeout is false makes these accessors throw, just as it
            // would if used directly.
            set => BackgroundStream.ReadTimeout = value;
        }

        /// <summary>
        /// Gets a value, in miliseconds, that determines how long the stream will attempt to write before timing out.
        /// </summary>
        /// <returns>A value, in miliseconds, that determines how long the stream will attempt to write before timing out.</returns>
        public override int WriteTimeout
        {
            get => BackgroundStream.WriteTimeout;
            set => BackgroundStream.WriteTimeout = value;
        }

        /// <summary>
        /// Gets a value that determines whether the current stream can time out.
        /// </summary>
        /// <returns>A value that determines whether the current stream can time out.</returns>
        public override bool CanTimeout => BackgroundStream.CanTimeout;

        /// <summary>
        /// Gets the service object.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            object service;
            // The wrapped stream is asked first through As, and the local ServiceProvider answers
            // only when that gives null. Services registered locally therefore never hide what the
            // wrapped stream already offers.
            if ((service = BackgroundStream.As(serviceType)) != null)
            {
                return service;
            }
            // This provider is per instance and starts empty; derived classes can register
            // services on it.
            return ServiceProvider.GetService(serviceType);
        }
    }
}
