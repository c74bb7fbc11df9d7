using System.Security.Cryptography;
using GalrozaOne.Utility;

namespace GalrozaOne.IO
{
    /// <summary>
    /// CryptoStream for reading
    /// </summary>
    public class CryptoReaderStream2 : Stream
    {
        private readonly Stream _inputStream;
        private readonly ICryptoTransform _transform;
        private byte[] _outputBuffer;
        private int _outputIndex;
        private int _outputLength;
        /// <summary>
        /// The read buffer is shared by all instances on the same thread, which keeps memory low
        /// but means it must not be kept across calls.
        /// </summary>
        [ThreadStatic]
        private static byte[] _padBuffer;
        /// <summary>
        /// Holds the last block read so far; it is held back because the final block must go
        /// through TransformFinalBlock to remove padding.
        /// </summary>
        private byte[] _paddingBlock;
        private byte[] _finalBuffer;
        private int _finalIndex;

        /// <summary>
        /// Size of the output buffer.
        /// </summary>
        const int BufferSize = 0x400;

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoReaderStream2"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="transform">The transform.</param>
        public CryptoReaderStream2(Stream stream, ICryptoTransform transform)
            : this(stream, transform, new byte[BufferSize])
        {
            // These assignments repeat what the chained constructor already did.
            _inputStream = stream;
            _transform = transform;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoReaderStream2"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="transform">The transform.</param>
        /// <param name="outputBuffer">The output buffer.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">outputBuffer;output buffer must be at least 3 times the size of an input block</exception>
        private CryptoReaderStream2(Stream stream, ICryptoTransform transform, byte[] outputBuffer)
        {
            // Room is needed for the held-back block plus one more block beyond the bulk read;
            // with 16-byte blocks the buffer must be at least 48 bytes.
            if (outputBuffer.Length < transform.InputBlockSize * 3)
                throw new ArgumentOutOfRangeException(nameof(outputBuffer), outputBuffer.Length,
                    "output buffer must be at least 3 times the size of an input block");
            _inputStream = stream;
            _transform = transform;
            _outputBuffer = outputBuffer;
        }

        /// <summary>
        /// Return the intermediate buffer; initialize it if necessary.
        /// </summary>
        /// <returns>Bytes buffer, max 
        /// Memory usage is transform.InputSize + transform.OutputSize
        /// </returns>
        private byte[] GetReadBuffer()
        {
            var wantedBufferSize = WantedInputBufferSize();
            // The thread buffer only grows; a smaller request reuses a larger buffer.
            if (_padBuffer == null || _padBuffer.Length < wantedBufferSize)
                _padBuffer = new byte[wantedBufferSize];
            return _padBuffer;
        }

        /// <summary>
        /// Wanteds the size of the input buffer.
        /// That's maximum. We need some room for transforming data when filling buffer.
        /// </summary>
        /// <returns></returns>
        private int WantedInputBufferSize()
            => (_outputBuffer.Length / _transform.OutputBlockSize - 2) * _transform.InputBlockSize;

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // A null output buffer means the end of stream was reached already.
            if (_outputBuffer != null)
                DisposeOutputBuffer();
            // The stream owns both the input stream and the transform and disposes them with
            // itself.
            _inputStream.Dispose();
            _transform.Dispose();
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
            var totalCopyCount = 0;
            while (count > 0)
            {
                FillBuffer();
                // After the end of stream all remaining bytes come from the final buffer; once it
                // is drained, reads return zero.
                if (_outputBuffer == null) // means EOS
                {
                    var lastCopyCount = Math.Min(_finalBuffer.Length - _finalIndex, count);
                    BytesUtility.Copy(_finalBuffer, _finalIndex, buffer, offset, lastCopyCount);
                    _finalIndex += lastCopyCount;
                    totalCopyCount += lastCopyCount;
                    break;
                }
                // A zero count here is possible when the buffer is refilled but yields no bytes,
                // and the loop then tries again.
                var copyCount = Math.Min(_outputLength - _outputIndex, count);
                BytesUtility.Copy(_outputBuffer, _outputIndex, buffer, offset, copyCount);
                _outputIndex += copyCount;
                totalCopyCount += copyCount;
                offset += copyCount;
                count -= copyCount;
            }
            return totalCopyCount;
        }

        /// <summary>
        /// Fills the buffer, if necessary
        /// </summary>
        private void FillBuffer()
        {
            if (_outputBuffer == null)
                return;
            // Refill only when every transformed byte was handed out.
            if (_outputIndex != _outputLength)
                return;
            var inputBlockSize = _transform.InputBlockSize;
            var readBuffer = GetReadBuffer();
            // ReadAll is expected to fill the buffer unless the input ends, so a short count marks
            // the end of input.
            var readCount = _inputStream.ReadAll(readBuffer, 0, WantedInputBufferSize());
            // End of stream?
            if ((_paddingBlock != null && readCount == 0) ||
                (_paddingBlock == null && readCount <= inputBlockSize))
            {
                // With nothing left to hold back, the remaining bytes or the held-back block are
                // finished here.
                CompleteTransform(readCount);
                return;
            }
            _outputLength = 0;
            if (_paddingBlock != null)
                _outputLength += _transform.TransformBlock(_paddingBlock, 0, inputBlockSize, _outputBuffer, 0);
            else
                _paddingBlock = new byte[inputBlockSize];
            // The last block of this read is held back; with 992 bytes read and 16-byte blocks,
            // 976 bytes are transformed now and 16 are kept.
            var transformableLength = readCount - inputBlockSize;
            BytesUtility.Copy(readBuffer, transformableLength, _paddingBlock, 0, inputBlockSize);
            if (transformableLength > 0)
                try
                {
                    _outputLength += _transform.TransformBlock(readBuffer, 0, transformableLength, _outputBuffer,
                        _outputLength);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // A size error from the transform is reported as invalid encrypted data,
                    // typically when input is not a whole number of blocks.
                    throw new CryptographicException("Invalid data", ex);
                }
            _outputIndex = 0;
            // When the transform buffered everything and produced nothing, the stream is finished
            // instead of returning an empty buffer.
            if (_outputLength == 0)
                CompleteTransform(readCount);
        }

        /// <summary>
        /// Completes the transform.
        /// </summary>
        private void CompleteTransform(int readCount)
        {
            // We are at the end, let's finish it
            DisposeOutputBuffer();
            // Test edge case where data size is multiple of block size
            // so no remnant data is available
            // If read count is zero -> there's no remnant
            if (_paddingBlock == null)
            {
                // Empty input yields empty output without calling the transform.
                if (readCount == 0)
                    _finalBuffer = Array.Empty<byte>();
                else
                    _finalBuffer = _transform.TransformFinalBlock(_padBuffer!, 0, readCount);
            }
            else
                _finalBuffer = _transform.TransformFinalBlock(_paddingBlock, 0, _paddingBlock.Length);
        }

        /// <summary>
        /// Disposes the output buffer.
        /// We may dispose it, because we won't use it again.
        /// </summary>
        private void DisposeOutputBuffer()
            => _outputBuffer = null!;

        /// <summary>
        /// Always true.
        /// </summary>
        public override bool CanRead => true;

        /// <summary>
        /// Always false
        /// </summary>
        public override bool CanSeek => false;

        /// <summary>
        /// Always false.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Always throws.
        /// </summary>
        public override long Length => throw new InvalidOperationException();

        /// <summary>
        /// Always throws.
        /// </summary>
        public override long Position
        {
            // The decrypted length is unknown until the end, so no position is kept.
            get => throw new InvalidOperationException();
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Always throws.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
            => throw new InvalidOperationException();

        /// <summary>
        /// Always throws.
        /// </summary>
        /// <param name="value">offset.</param>
        public override void SetLength(long value)
            => throw new InvalidOperationException();

        /// <summary>
        /// Always throws.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
            => throw new InvalidOperationException();
    }
}
