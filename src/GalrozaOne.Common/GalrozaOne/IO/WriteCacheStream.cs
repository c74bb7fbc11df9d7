using System;
using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Cache stream for write operations
    /// </summary>
    public class WriteCacheStream : CacheStream
    {
        /// <summary>
        /// Once true it is never reset, so GetAndClearBuffer stays unavailable for the rest of this
        /// instance's life.
        /// </summary>
        private bool _hasFlushed;
        /// <summary>
        /// Number of buffered bytes not yet sent, always between 0 and BufferLength.
        /// </summary>
        private int _dataTopIndex;
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteCacheStream" /> class.
        /// </summary>
        /// <param name="stream">target stream.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        public WriteCacheStream(Stream stream, int bufferSize)
            : base(stream, bufferSize)
        {
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// <returns>
        /// true if the stream supports seeking; otherwise, false.
        /// </returns>
        public override bool CanSeek => false;

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// <returns>
        /// true if the stream supports reading; otherwise, false.
        /// </returns>
        public override bool CanRead => false;

        /// <summary>
        /// Gets a value indicating whether this <see cref="WriteCacheStream" /> has flushed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has flushed; otherwise, <c>false</c>.
        /// </value>
        public bool HasFlushed => _hasFlushed;

        /// <summary>
        /// releases mark
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private void SetReleaseMark(bool value)
        {
            _hasFlushed = value;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Buffered bytes are pushed to the target before the base class releases it, otherwise
            // they would be lost.
            Flush();
            base.Dispose(disposing);
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        public override void Flush()
        {
            // Nothing can be written once there is no target stream, so buffered bytes stay where
            // they are.
            if (BackgroundStream == null)
                return;
            // Marked before the lock and even when the buffer is empty, so any Flush call blocks
            // later GetAndClearBuffer.
            SetReleaseMark(true);
            lock (_syncRoot)
            {
                // Buffered bytes must go to the target before the base flush, keeping write order
                // intact.
                if (_dataTopIndex > 0)
                    Flush(GetBuffer(), _dataTopIndex);
                _dataTopIndex = 0;
                base.Flush();
            }
        }

        /// <summary>
        /// Flush cached data to target stream
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="length">The length.</param>
        protected virtual void Flush(byte[] buffer, int length)
        {
            // Goes to the base Write, not this class's Write, so flushed data is not buffered
            // again.
            base.Write(buffer, 0, length);
        }

        /// <summary>
        /// Get copy of buffer. Then clears the buffer (releases mark)
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">WriteCacheStream buffer can only be read when no data was sent to target stream</exception>
        /// <exception cref="System.ArgumentException">target buffer size must be at least equal to stream buffer size</exception>
        public int GetAndClearBuffer(byte[] buffer, int offset, int count)
        {
            lock (_syncRoot)
            {
                if (HasFlushed)
                    throw new InvalidOperationException("WriteCacheStream buffer can only be read when no data was sent to target stream");
                // Requires room for a full buffer regardless of how many bytes are actually held,
                // e.g. BufferLength 4096 needs count of at least 4096.
                if (count < BufferLength)
                    throw new ArgumentException("target buffer size must be at least equal to stream buffer size");
                var localTopIndex = _dataTopIndex;
                Buffer.BlockCopy(GetBuffer(), 0, buffer, offset, localTopIndex);
                _dataTopIndex = 0;
                return localTopIndex;
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies <paramref name="count" /> bytes from <paramref name="buffer" /> to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        /// <exception cref="System.NotSupportedException">The stream does not support writing.</exception>
        /// <exception cref="System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_syncRoot)
            {
                // A write larger than the whole buffer bypasses it: pending bytes are flushed
                // first so the order on the target is kept.
                if (count > BufferLength)
                {
                    Flush();
                    base.Write(buffer, offset, count);
                    return;
                }

                // Flushes when the new data would overflow, e.g. BufferLength 100 holding 80 plus
                // 30 incoming flushes first, then buffers the 30.
                if (count + _dataTopIndex > BufferLength)
                    Flush();

                Buffer.BlockCopy(buffer, offset, GetBuffer(), _dataTopIndex, count);
                _dataTopIndex += count;
            }
        }
    }
}
