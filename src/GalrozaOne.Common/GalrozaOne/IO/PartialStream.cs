using System;
using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Stream part of a bigger layer
    /// </summary>
    /// <seealso cref="System.IO.Stream" />
    public class PartialStream : Stream
    {
        /// <summary>
        /// The backing stream is shared, not owned: this class never disposes it, and every read or
        /// write re-seeks it because other views may have moved it.
        /// </summary>
        private readonly Stream _backingStream;
        /// <summary>
        /// Absolute start of this view inside the backing stream; the view's position 0 maps to
        /// this offset.
        /// </summary>
        private readonly long _offset;
        private readonly long _length;
        /// <summary>
        /// Position relative to the view, kept in the range 0 to _length by Seek but not by the
        /// Position setter.
        /// </summary>
        private long _position;
        /// <summary>
        /// Guards the seek-then-read and seek-then-write pairs so two threads on this view cannot
        /// interleave between them.
        /// </summary>
        private object _lock = new object();


        /// <summary>
        /// Initializes a new instance of the <see cref="PartialStream"/> class.
        /// </summary>
        /// <param name="backingStream">The backing stream.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        public PartialStream(Stream backingStream, long offset, long length)
        {
            _length = length;
            _backingStream = backingStream;
            _offset = offset;
            _position = 0;
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        public override void Flush()
        {
            _backingStream.Flush();
        }

        /// <summary>
        /// When overridden in a derived class, sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the <paramref name="origin" /> parameter.</param>
        /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin" /> indicating the reference point used to obtain the new position.</param>
        /// <returns>
        /// The new position within the current stream.
        /// </returns>
        /// <exception cref="System.NotSupportedException">CanSeek is false</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">origin
        /// 
        /// </exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Seeking only makes sense if the backing stream can honour it on the next read or
            // write.
            if (!_backingStream.CanSeek)
                throw new NotSupportedException();
            switch (origin)
            {
                case SeekOrigin.Begin:
                    _position = offset;
                    break;
                case SeekOrigin.Current:
                    _position += offset;
                    break;
                case SeekOrigin.End:
                    // Offset is added, so a negative value moves back from the end: with
                    // _length 100, Seek(-10, End) gives 90.
                    _position = _length + offset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("origin");
            }
            // Out-of-range targets are clamped rather than rejected, so Seek(-5, Begin) lands on 0
            // and never throws.
            if (_position < 0)
                _position = 0;
            if (_position > _length)
                _position = _length;
            return _position;
        }

        /// <summary>
        /// When overridden in a derived class, sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        /// <exception cref="System.NotSupportedException">not supported</exception>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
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
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_lock)
            {
                // On a non-seekable backing stream the read continues from wherever it currently
                // is, so the offset is honoured only when seeking works.
                if (_backingStream.CanSeek)
                    _backingStream.Seek(_offset + _position, SeekOrigin.Begin);
                // Caps the read at the view's end: with _length 100 and _position 95, a request
                // for 10 bytes reads at most 5.
                var remaining = _length - _position;
                if (count > remaining)
                    count = (int)remaining;
                // Returning early avoids a zero-length backing read and signals end of view to the
                // caller.
                if (count == 0)
                    return 0;
                var read = _backingStream.Read(buffer, offset, count);
                // Advances by the bytes actually read, which may be fewer than requested.
                _position += read;
                return read;
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies <paramref name="count" /> bytes from <paramref name="buffer" /> to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_lock)
            {
                // Writes that would run past the view's end are refused, so they never reach the
                // rest of the backing stream.
                if (count > _length - _position)
                    throw new IOException("Write would extend past the end of the stream.");
                if (_backingStream.CanSeek)
                    _backingStream.Seek(_offset + _position, SeekOrigin.Begin);
                _backingStream.Write(buffer, offset, count);
                _position += count;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// <returns>
        /// true if the stream supports reading; otherwise, false.
        /// </returns>
        public override bool CanRead => _backingStream.CanRead;

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// <returns>
        /// true if the stream supports seeking; otherwise, false.
        /// </returns>
        public override bool CanSeek => _backingStream.CanSeek;

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// <returns>
        /// true if the stream supports writing; otherwise, false.
        /// </returns>
        public override bool CanWrite => _backingStream.CanWrite;

        /// <summary>
        /// When overridden in a derived class, gets the length in bytes of the stream.
        /// </summary>
        /// <returns>
        /// A long value representing the length of the stream in bytes.
        /// </returns>
        /// <exception cref="System.NotSupportedException">A class derived from Stream does not support seeking.</exception>
        /// <exception cref="System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
        public override long Length
        {
            get
            {
                // Length is reported only when the backing stream can seek, matching the Stream
                // contract for non-seekable streams.
                if (!_backingStream.CanSeek)
                    throw new NotSupportedException();
                return _length;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets or sets the position within the current stream.
        /// </summary>
        /// <returns>
        /// The current position within the stream.
        /// </returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        /// <exception cref="System.NotSupportedException">The stream does not support seeking.</exception>
        /// <exception cref="System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
        public override long Position
        {
            get
            {
                if (!_backingStream.CanSeek)
                    throw new NotSupportedException();
                return _position;
            }
            set
            {
                if (!_backingStream.CanSeek)
                    throw new NotSupportedException();
                // The setter is not clamped like Seek; a later Read computes remaining from this
                // raw value.
                _position = value;
            }
        }
    }
}
