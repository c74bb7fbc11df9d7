using System;
using System.Diagnostics;
using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Base of the pipe streams: a circular buffer shared by the writing and the reading side, with
    /// the timeout check of blocking operations. Not seekable.
    /// </summary>
    public abstract class AbstractPipeStream : Stream
    {
        private readonly CircularBuffer buffer;
        private bool disposed;

        protected AbstractPipeStream(int bufferSize)
        {
            buffer = new CircularBuffer(bufferSize);
        }

        /// <summary>The buffer shared by both sides; lock it while using it</summary>
        protected CircularBuffer Buffer => buffer;

        protected bool IsDisposed => disposed;

        /// <summary>
        /// Throws a <see cref="TimeoutException"/> when the operation timed by <paramref name="stopwatch"/>
        /// lasted more than <paramref name="timeout"/> milliseconds (<see cref="System.Threading.Timeout.Infinite"/> never times out).
        /// </summary>
        protected static void CheckTimeout(int timeout, Stopwatch stopwatch)
        {
            if (timeout != System.Threading.Timeout.Infinite && stopwatch.ElapsedMilliseconds > timeout)
                throw new TimeoutException($"Pipe operation timed out after {timeout} ms");
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override bool CanTimeout => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            disposed = true;
            base.Dispose(disposing);
        }
    }
}
