namespace GalrozaOne.IO
{
    /// <summary>
    /// A stream that writes full blocks
    /// </summary>
    public abstract class BlockWriterStream : Stream
    {
        /// <summary>
        /// The buffer
        /// </summary>
        private readonly byte[] _buffer;

        /// <summary>
        /// The buffer index
        /// </summary>
        private int _bufferIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockWriterStream" /> class.
        /// </summary>
        /// <param name="blockSize">Size of the block.</param>
        protected BlockWriterStream(int blockSize)
        {
            // The block size is fixed here; a zero size would make Write loop forever, as no byte
            // could ever be copied.
            _buffer = new byte[blockSize];
        }

        /// <summary>
        /// Always <c>false</c>.
        /// </summary>
        public override bool CanRead => false;

        /// <summary>
        /// Gets always <c>false</c>.
        /// </summary>
        public override bool CanSeek => false;

        /// <summary>
        /// Gets always <c>true</c>.
        /// </summary>
        public override bool CanWrite => true;

        /// <summary>
        /// Not seekable.
        /// </summary>
        /// <exception cref="InvalidOperationException">Stream is not seekable</exception>
        public override long Length => throw new InvalidOperationException("Stream is not seekable");

        /// <summary>
        /// Not seekable.
        /// </summary>
        /// <exception cref="InvalidOperationException">Stream is not seekable</exception>
        public override long Position
        {
            // Position cannot be tracked because bytes are handed out in blocks through Flush and
            // never kept.
            get => throw new InvalidOperationException("Stream is not seekable");
            set => throw new InvalidOperationException("Stream is not seekable");
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposal hands over the last partial block, so the derived Flush must accept fewer
            // bytes than the block size.
            FlushBuffer();
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Always throws an exception (unsupported)
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
            => throw new InvalidOperationException("Stream is not readable");

        /// <summary>
        /// Always throws an exception (unsupported)
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
            => throw new InvalidOperationException("Stream is not seekable");

        /// <summary>
        /// Always throws an exception (unsupported)
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value)
            => throw new InvalidOperationException("Stream is not seekable");

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Each pass fills the block as far as it can; a write larger than several blocks
            // triggers one Flush per full block.
            while (count > 0)
            {
                // Never more than the room left in the block, so the buffer index never passes the
                // block size.
                var copyCount = Math.Min(count, _buffer.Length - _bufferIndex);
                Utility.BytesUtility.Copy(buffer, offset, _buffer, _bufferIndex, copyCount);
                _bufferIndex += copyCount;
                // Flushing as soon as the block is full keeps every Flush, but the last, exactly
                // one block long.
                if (_bufferIndex == _buffer.Length)
                    FlushBuffer();
                offset += copyCount;
                count -= copyCount;
            }
        }

        /// <summary>
        /// Writes data from buffer to stream.
        /// </summary>
        public void FlushBuffer()
        {
            // Nothing is handed over for an empty block, so a second dispose or an extra
            // FlushBuffer call does not emit a zero-length block.
            if (_bufferIndex == 0)
                return;
            // Only the filled part is passed; the span points into the shared buffer and is
            // overwritten by the next writes.
            Flush(_buffer.AsSpan(..(_bufferIndex)));
            _bufferIndex = 0;
        }

        /// <summary>
        /// Flushes a full block.
        /// A block may not be full, though, when stream is disposed,
        /// so be ready to accept partial buffer.
        /// </summary>
        protected abstract void Flush(ReadOnlySpan<byte> buffer);
    }
}
