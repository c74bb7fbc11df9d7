using System;
using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Chuncked stream that allows writing to memory and retrieving content locally when ready.
    /// </summary>
    public class ChunkStream : Stream
    {
        /// <summary>
        /// These flags never change, so the stream always reports reading, seeking and writing as
        /// supported.
        /// </summary>
        private readonly bool _canRead = true;
        private readonly bool _canSeek = true;
        private readonly bool _canWrite = true;
        private byte[] _current;
        private readonly int _initialChunkLength;
        private EventHandler<ChunkStreamFilledEventArgs> _onFilled;
     
        private long _length;
        private long _position;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChunkStream"/> class.
        /// </summary>
        /// <param name="chunkSize">maximum chunk size</param>
        public ChunkStream(int chunkSize)
        {
            // The chunk size is both the buffer size and the length at which a chunk is handed
            // over.
            _initialChunkLength = chunkSize;
            // we need a buffer now, and it's cheap to allocate as current position is zero 
            _current = new byte[chunkSize];
            _length = 0;
        }

        /// <summary>
        /// Occurs when a full stream buffer is flushed
        /// </summary>
        public event EventHandler<ChunkStreamFilledEventArgs> Filled
        {
            add => _onFilled += value;
            remove => _onFilled -= value;
        }

        /// <summary>
        /// This accessor exposes the handler list as it stands; it is a snapshot of the delegate
        /// chain.
        /// </summary>
        private EventHandler<ChunkStreamFilledEventArgs> GetFilledHandler() => _onFilled;

        /// <summary>
        /// Clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
            // Flush hands over the current chunk even when it is not full, then starts an empty
            // one.
            Complete();
        }

        /// <summary>
        /// Sets the position within the current stream.
        /// </summary>
        /// <param name="offset">Byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type <see cref="SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
        /// <returns>
        /// The new position within the current stream.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Kept to restore the position when the target is out of range, so a failed seek
            // leaves the stream unchanged.
            var oldPosition = Position;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    // The offset is added after moving to the origin; SeekOrigin.Current keeps the
                    // present position as base.
                    Position = 0;
                    break;
                case SeekOrigin.End:
                    Position = _length;
                    break;
            }
            // The target must lie within the written bytes or at the exact length, so appending
            // after a seek is possible.
            if (Position + offset > _length || Position + offset < 0)
            {
                Position = oldPosition;
                throw new ArgumentOutOfRangeException();
            }
            return Position += offset;
        }

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public override void SetLength(long value)
        {
            // The length can never exceed one chunk, because only one chunk is held in memory at a
            // time.
            if (value > _initialChunkLength)
                throw new ArgumentOutOfRangeException();
            _length = value;
        }

        /// <summary>
        /// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Only the offset is checked; the byte loop below relies on offset plus count staying
            // within the buffer.
            if (offset > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be lower than buffer size");
            for (var readOffset = offset; readOffset < count + offset; readOffset++)
            {
                // The chunk is handed over before writing the byte that would overflow it, so with
                // a chunk size of 4 and 6 bytes written, one chunk of 4 goes out and 2 bytes
                // remain.
                if (Position == _initialChunkLength)
                    Complete();
                // Bytes go to the current position, so after a seek they overwrite earlier bytes;
                // the length grows only past its end.
                _current[Position++] = buffer[readOffset];
                _length = Math.Max(_length, Position);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="Stream"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Only the bytes of the current chunk, from the position to the length, can be read.
            var available = (int)Math.Max(0, Math.Min(count, _length - Position));
            Buffer.BlockCopy(_current, (int)Position, buffer, offset, available);
            Position += available;
            return available;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposal hands over the remaining bytes, even an empty chunk, because Complete does
            // not check for zero.
            Complete();
        }

        /// <summary>
        /// Notifies all consumers that stream is ready and empty current
        /// </summary>
        private void Complete()
        {
            // The chunk size is the length, not the current position, so bytes past a backward
            // seek are kept.
            var data = new byte[_length];
            Buffer.BlockCopy(_current, 0, data, 0, (int)_length);
            // Handlers receive a fresh copy, so they may keep it after the buffer is replaced.
            _onFilled?.Invoke(this, new ChunkStreamFilledEventArgs(data, _length));
            _current = new byte[_initialChunkLength];
            // Both reset to zero, so positions reported in events are relative to the chunk, not
            // the whole stream.
            _length = Position = 0;
        }

        /// <summary>
        /// Gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// <returns>
        /// true if the stream supports reading; otherwise, false.
        /// </returns>
        public override bool CanRead => _canRead;

        /// <summary>
        /// Gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// <returns>
        /// true if the stream supports seeking; otherwise, false.
        /// </returns>
        public override bool CanSeek => _canSeek;

        /// <summary>
        /// Gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// <returns>
        /// true if the stream supports writing; otherwise, false.
        /// </returns>
        public override bool CanWrite => _canWrite;

        /// <summary>
        /// Gets the length in bytes of the stream.
        /// </summary>
        /// <returns>
        /// A long value representing the length of the stream in bytes.
        /// </returns>
        public override long Length => _length;

        /// <summary>
        /// Gets or sets the position within the current stream.
        /// </summary>
        /// <returns>
        /// The current position within the stream.
        /// </returns>
        public override long Position { get => _position; set => _position = value; }
    }

    /// <summary>
    /// EventArgs for ChunkStreams.
    /// </summary>
    public class ChunkStreamFilledEventArgs : EventArgs
    {
        /// <summary>
        /// Content of current chunk.
        /// </summary>
        private readonly byte[] _content;

        /// <summary>
        /// Position of writer in stream
        /// </summary>
        private readonly long _position;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChunkStreamFilledEventArgs"/> class.
        /// </summary>
        /// <param name="content">Content.</param>
        /// <param name="position">Position of writer in stream this length corresponds to.</param>
        public ChunkStreamFilledEventArgs(byte[] content, long position)
        {
            // The array is stored as given; handlers share the same instance.
            _content = content;
            _position = position;
        }

        /// <summary>
        /// Gets the content of the chunk.
        /// </summary>
        public byte[] Content => _content;

        /// <summary>
        /// Gets the position of writer in stream.
        /// </summary>
        public long Position => _position;
    }
}
