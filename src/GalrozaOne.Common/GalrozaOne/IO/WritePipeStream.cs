using GalrozaOne.Threading;
using System;
using System.Diagnostics;
using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Stream object that offers a way to send an access to a <see cref="Stream.Read"/>
    /// </summary>
    public class WritePipeStream : AbstractPipeStream
    {
        /// <summary>
        /// Stores the close window flag, to broadcast error when reading/writing streams
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// The write timeout.
        /// </summary>
        private int writeTimeout = System.Threading.Timeout.Infinite;

        /// <summary>
        /// Initializes a new instance of the <see cref="WritePipeStream"/> class.
        /// </summary>
        /// <param name="bufferSize">Size of the buffer.</param>
        public WritePipeStream(int bufferSize)
            : base(bufferSize)
        {
        }

        /// <summary>
        /// Tries to write, eventually waiting for some place to write into.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Write and ReadPipe lock this same buffer object, so reading and writing never touch
            // it at once.
            var circularBuffer = Buffer;
            if (IsDisposed)
            {
                throw new ObjectDisposedException("this");
            }
            var sw = Stopwatch.StartNew();
            var spin = 0;
            var position = 0;
            for (; ; )
            {
                int written;
                lock (circularBuffer)
                {
                    // Each pass writes as much as fits, and position accumulates partial writes.
                    // With count 0 the loop ends after one pass.
                    written = circularBuffer.Write(buffer, offset + position, count - position);
                    position += written;
                    // io could succeed => reset spin
                    if (written > 0)
                        spin = 0;
                    else
                        if (spin < 100)
                        spin++;
                }
                if (position == count)
                    break;

                // The clock started when Write began and is never restarted, so partial progress
                // does not extend the timeout. The check runs only while bytes remain.
                CheckTimeout(WriteTimeout, sw);

                // Backoff: spin returns to 0 after any progress and otherwise grows by one per
                // empty pass, up to 100. The value passed to Fiber.Sleep thus rises 1, 2, … 100
                // while the buffer stays full.
                Fiber.Sleep(spin);
            }
        }

        /// <summary>
        /// Tries to read, waiting eventually for something to read.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public int ReadPipe(byte[] buffer, int offset, int count)
        {
            var circularBuffer = Buffer;
            if (IsDisposed)
            {
                throw new ObjectDisposedException("this");
            }
            var spin = 0;
            for (; ; )
            {
                lock (circularBuffer)
                {
                    var read = circularBuffer.Read(buffer, offset, count);
                    if (read > 0)
                        return read;
                    // Buffered bytes are returned before end of stream is reported: after
                    // disposal, reads drain what remains and then return 0.
                    if (isDisposed)
                        return 0;
                    if (spin < 100)
                        spin++;
                }
                // Reads have no timeout. They wait until data arrives or the stream is disposed,
                // with the same backoff as Write.
                Fiber.Sleep(spin);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Only sets the flag; ReadPipe checks it under the buffer lock after each empty read.
            isDisposed = true;
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// <returns>true if the stream supports writing; otherwise, false.</returns>
        public override bool CanWrite => true;

        /// <summary>
        /// Gets or sets a value, in miliseconds, that determines how long the stream will attempt to write before timing out.
        /// </summary>
        /// <returns>A value, in miliseconds, that determines how long the stream will attempt to write before timing out.</returns>
        public override int WriteTimeout
        {
            // Stored locally with a default of Infinite; Write reads it again on every pass that
            // still has bytes left.
            get => writeTimeout;
            set => writeTimeout = value;
        }
    }
}
