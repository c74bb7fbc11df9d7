using GalrozaOne.Events;
using System;
using System.IO;

namespace GalrozaOne.IO;

/// <summary>
/// Wraps a stream, with events.
/// User data is required for event args.
/// </summary>
public class EventStream<TUserData> : WrapperStream
{
    /// <summary>
    /// The user data storage.
    /// Cannot be a property, since it is sometimes accessed during disposing, when the actual value was disposed
    /// </summary>
    protected readonly TUserData UserData;

    /// <summary>
    /// Event: Data written.
    /// </summary>
    public event EventHandler<EventStreamTransferEventArgs<TUserData>>? WriteData;

    /// <summary>
    /// Event: Data read.
    /// </summary>
    public event EventHandler<EventStreamTransferEventArgs<TUserData>>? ReadData;

    /// <summary>
    /// Event: Object is being disposed.
    /// </summary>
    public event EventHandler<EventStreamDisposingEventArgs<TUserData>>? Disposing;

    /// <summary>
    /// Event: All event handler were called and object can be released.
    /// </summary>
    public event EventHandler<EventStreamDisposedEventArgs<TUserData>>? Disposed;

    /// <summary>
    /// Creates a new instance of <see cref="EventStream{TUserData}"/>.
    /// </summary>
    /// <param name="backgroundStream">The background stream.</param>
    /// <param name="userData">The user data.</param>
    public EventStream(Stream backgroundStream, TUserData userData)
        : base(backgroundStream)
    {
        // Kept in a field so the value stays readable by disposal handlers after the wrapped
        // stream is gone.
        UserData = userData;
    }

    private bool isDisposed;

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        // Disposing is raised before the wrapped stream is released, so handlers can still use the
        // stream passed in its args.
        if (disposing && !isDisposed)
            OnDisposing();
        base.Dispose(disposing);
        if (disposing)
        {
            // Disposed is raised once; a second explicit dispose logs a warning instead of raising
            // it again.
            if (!isDisposed)
                OnDisposed();
            else
                Log.Log9.WriteWarning($"{GetType()}.Dispose(bool) already disposed");
        }
        // Set even on finalizer calls, so a later explicit dispose raises neither event.
        isDisposed = true;
    }

    /// <summary>
    /// Reads the specified buffer.
    /// </summary>
    /// <param name="buffer">The buffer.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    /// <returns></returns>
    public override int Read(byte[] buffer, int offset, int count)
    {
        // The event reports the count the wrapped stream returned, not the requested count, so
        // handlers see zero at end of stream.
        var read = base.Read(buffer, offset, count);
        OnReadData(read);
        return read;
    }

    /// <summary>
    /// Called when data is read.
    /// </summary>
    /// <param name="bytesRead">The bytes read.</param>
    protected void OnReadData(int bytesRead)
    {
        EventUtility.Raise(ReadData, this, new EventStreamTransferEventArgs<TUserData>(UserData, bytesRead, EventStreamOperation.Read));
    }

    /// <summary>
    /// Writes the specified buffer.
    /// </summary>
    /// <param name="buffer">The buffer.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    public override void Write(byte[] buffer, int offset, int count)
    {
        // Raised only after the wrapped write returns, so a failing write raises no event; the
        // count reported is the requested one.
        base.Write(buffer, offset, count);
        OnWriteData(count);
    }

    /// <summary>
    /// Called on data write.
    /// </summary>
    /// <param name="count">The count.</param>
    protected void OnWriteData(int count)
    {
        EventUtility.Raise(WriteData, this, new EventStreamTransferEventArgs<TUserData>(UserData, count, EventStreamOperation.Write));
    }

    /// <summary>
    /// Called when this stream was disposed (very last event called).
    /// </summary>
    protected void OnDisposed()
    {
        EventUtility.Raise(Disposed, this, new EventStreamDisposedEventArgs<TUserData>(UserData));
    }

    /// <summary>
    /// Called before this stream is disposed (first event called).
    /// </summary>
    protected void OnDisposing()
    {
        // Passes the wrapped stream so handlers can reach it while it is still open.
        EventUtility.Raise(Disposing, this, new EventStreamDisposingEventArgs<TUserData>(UserData, BackgroundStream));
    }
}
