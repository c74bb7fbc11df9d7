using GalrozaOne.Events;

namespace GalrozaOne.IO
{
    /// <summary>
    /// This stream is a wrapper that allows to receive event telling about the background operations.
    /// <example>
    /// This sample shows how to receive events about bytes count written or read by the stream.
    /// <code>
    /// using EventStream eventStream = new(backgroundStream);
    /// eventStream.WriteData += delegate (object? sender, EventStreamTransferEventArgs e)
    ///    {
    ///     Console.WriteLine("wrote {0} bytes", e.ByteCount);
    ///    };
    /// </code>
    /// </example>
    /// </summary>
    public class EventStream : WrapperStream
    {
        /// <summary>
        /// Whether the stream was already disposed.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Event fired on data writen in stream.
        /// </summary>
        public event EventHandler<EventStreamTransferEventArgs>? WriteData;

        /// <summary>
        /// Event fired on <see cref="Read" />.
        /// </summary>
        public event EventHandler<EventStreamTransferEventArgs>? ReadData;

        /// <summary>
        /// Event fired before the stream is disposed.
        /// </summary>
        public event EventHandler<EventStreamDisposingEventArgs>? Disposing;

        /// <summary>
        /// Event fired just after the stream is disposed.
        /// </summary>
        public event EventHandler<EventStreamDisposedEventArgs>? Disposed;

        /// <summary>
        /// Returns the current handler list for the disposing event.
        /// </summary>
        private EventHandler<EventStreamDisposingEventArgs>? GetDisposingHandler()
            => Disposing;

        /// <summary>
        /// The internal parameter that will be passed through the event
        /// </summary>
        private readonly object? userData;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStream" /> class.
        /// </summary>
        /// <param name="backgroundStream">The background stream.</param>
        /// <param name="userData">The user data that will be passed in events.</param>
        public EventStream(Stream backgroundStream, object? userData = null) : base(backgroundStream) =>
            this.userData = userData;

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The disposing event fires before the wrapped stream is released, so handlers can
            // still use it.
            if (disposing && !isDisposed)
                OnDisposing();
            base.Dispose(disposing);
            if (disposing)
                if (!isDisposed)
                    OnDisposed();
            // Set on every call, so events fire once even when Dispose is called twice.
            isDisposed = true;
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
            // The event reports the bytes actually read, which is zero at end of stream.
            var bytesRead = base.Read(buffer, offset, count);
            OnReadData(bytesRead);
            return bytesRead;
        }

        /// <summary>
        /// Called when on data is read.
        /// </summary>
        /// <param name="bytesRead">The byte count.</param>
        protected virtual void OnReadData(int bytesRead)
        {
            ReadData.Raise(this, new EventStreamTransferEventArgs(userData, bytesRead, EventStreamOperation.Read));
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
            // Raised only after the write succeeds; a failing write raises nothing.
            OnWriteData(count);
        }

        /// <summary>
        /// Called when on data is writen to stream.
        /// </summary>
        /// <param name="count">The byte count.</param>
        protected virtual void OnWriteData(int count)
        {
            WriteData.Raise(this, new EventStreamTransferEventArgs(userData, count, EventStreamOperation.Write));
        }

        /// <summary>
        /// Method called when disposing procedure completes.
        /// </summary>
        protected virtual void OnDisposed()
        {
            // Raised after the wrapped stream is released, so handlers must not use it.
            Disposed.Raise(this, new EventStreamDisposedEventArgs(userData));
        }

        /// <summary>
        /// Method called before disposing procedure.
        /// </summary>
        protected virtual void OnDisposing()
        {
            // The wrapped stream is passed while it is still open.
            Disposing.Raise(this, new EventStreamDisposingEventArgs(userData, BackgroundStream));
        }
    }

    /// <summary>
    /// EventArgs for a stream that was disposed.
    /// </summary>
    public class EventStreamDisposedEventArgs : EventArgs
    {
        private readonly object? userData;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStreamDisposedEventArgs" /> class.
        /// </summary>
        /// <param name="userData">EventArgs referencing the object that stream that was passed to <see cref="EventStream" /> constructor.</param>
        public EventStreamDisposedEventArgs(object? userData)
        {
            this.userData = userData;
        }

        /// <summary>
        /// Gets the user data.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        public object? UserData => userData;
    }

    /// <summary>
    /// Generic typed version of <see cref="EventStreamDisposedEventArgs" />.
    /// </summary>
    /// <typeparam name="TUserData">The type of the user data.</typeparam>
    public class EventStreamDisposedEventArgs<TUserData> : EventStreamDisposedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventStreamDisposedEventArgs{TUserData}" /> class.
        /// </summary>
        /// <param name="userData">The user data.</param>
        public EventStreamDisposedEventArgs(TUserData userData) : base(userData)
        {
        }

        /// <summary>
        /// Gets the user data.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        public new TUserData UserData => (TUserData)base.UserData!;
    }

    /// <summary>
    /// EventArgs for a stream about to be disposed.
    /// </summary>
    public class EventStreamDisposingEventArgs : EventArgs
    {
        private readonly Stream stream;
        private readonly object? userData;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStreamDisposingEventArgs" /> class.
        /// </summary>
        /// <param name="userData">EventArgs referencing the object that stream that was passed to <see cref="EventStream" /> constructor.</param>
        /// <param name="stream">Stream being closed.</param>
        public EventStreamDisposingEventArgs(object? userData, Stream stream)
        {
            this.stream = stream;
            this.userData = userData;
        }

        /// <summary>
        /// Gets the stream.
        /// </summary>
        /// <value>
        /// The stream.
        /// </value>
        public Stream Stream => stream;

        /// <summary>
        /// Gets the user data.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        public object? UserData => userData;
    }

    /// <summary>
    /// Generic typed version of <see cref="EventStreamDisposingEventArgs" />.
    /// </summary>
    /// <typeparam name="TUserData">The type of the user data.</typeparam>
    public class EventStreamDisposingEventArgs<TUserData> : EventStreamDisposingEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventStreamDisposingEventArgs{TUserData}" /> class.
        /// </summary>
        /// <param name="userData">The user data.</param>
        /// <param name="stream">Stream being closed.</param>
        public EventStreamDisposingEventArgs(TUserData userData, Stream stream) : base(userData, stream)
        {
        }

        /// <summary>
        /// Gets the user data.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        public new TUserData UserData => (TUserData)base.UserData!;
    }
}
