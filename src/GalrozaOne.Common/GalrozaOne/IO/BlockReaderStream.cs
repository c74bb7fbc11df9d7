using System;
using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// A forward-only read stream whose data comes by blocks: the derived class fills a buffer with the
    /// next block (<see cref="LoadBuffer"/>), and reads are served from it. Counterpart of <see cref="BlockWriterStream"/>.
    /// </summary>
    public abstract class BlockReaderStream : Stream
    {
        private byte[]? _buffer;
        private int _bufferLength;
        private int _bufferIndex;
        private bool _ended;

        /// <summary>
        /// Loads the next block into the buffer (which the method may allocate or grow).
        /// </summary>
        /// <returns>The number of bytes loaded; 0 at the end of the data</returns>
        protected abstract int LoadBuffer(ref byte[]? buffer);

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new InvalidOperationException("Stream is not seekable");

        public override long Position
        {
            get => throw new InvalidOperationException("Stream is not seekable");
            set => throw new InvalidOperationException("Stream is not seekable");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var total = 0;
            while (count > 0)
            {
                if (_bufferIndex == _bufferLength)
                {
                    if (_ended)
                        break;
                    _bufferIndex = 0;
                    _bufferLength = LoadBuffer(ref _buffer);
                    if (_bufferLength <= 0)
                    {
                        _bufferLength = 0;
                        _ended = true;
                        break;
                    }
                }
                var copyCount = Math.Min(count, _bufferLength - _bufferIndex);
                Array.Copy(_buffer!, _bufferIndex, buffer, offset, copyCount);
                _bufferIndex += copyCount;
                offset += copyCount;
                count -= copyCount;
                total += copyCount;
            }
            return total;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
            => throw new InvalidOperationException("Stream is not seekable");

        public override void SetLength(long value)
            => throw new InvalidOperationException("Stream is not seekable");

        public override void Write(byte[] buffer, int offset, int count)
            => throw new InvalidOperationException("Stream is not writable");
    }
}
