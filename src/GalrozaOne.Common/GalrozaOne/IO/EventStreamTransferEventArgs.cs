using System;

namespace GalrozaOne.IO;

/// <summary>
/// Event arguments for data transfer
/// </summary>
public class EventStreamTransferEventArgs : EventArgs
{
    /// <summary>
    /// Stored as object so the generic subclass can share this storage; the typed view casts it
    /// back on read.
    /// </summary>
    private readonly object userData;
    private readonly long bytesTransferred;
    private readonly EventStreamOperation operation;

    /// <summary>
    /// Creates a new instance of <see cref="EventStreamTransferEventArgs"/>.
    /// </summary>
    /// <param name="userData">The user data.</param>
    /// <param name="bytesTransferred">The bytes transferred.</param>
    /// <param name="operation">The last operation.</param>
    public EventStreamTransferEventArgs(object userData, long bytesTransferred, EventStreamOperation operation)
    {
        // Whatever is passed is kept as given; this class never checks or copies it.
        this.userData = userData;
        // For writes this is the requested count, for reads the count actually returned, which is
        // zero at end of stream.
        this.bytesTransferred = bytesTransferred;
        this.operation = operation;
    }

    /// <summary>
    /// Gets user data.
    /// </summary>
    /// <value>
    /// The user data.
    /// </value>
    public object UserData => userData;

    /// <summary>
    /// Gets the bytes transferred.
    /// </summary>
    /// <value>
    /// The bytes transferred.
    /// </value>
    public long BytesTransferred => bytesTransferred;

    /// <summary>
    /// Gets the operation.
    /// </summary>
    /// <value>
    /// The operation.
    /// </value>
    public EventStreamOperation Operation => operation;
}

/// <summary>
/// Generic <see cref="EventStreamTransferEventArgs"/>
/// </summary>
public class EventStreamTransferEventArgs<TUserData> : EventStreamTransferEventArgs
{
    /// <summary>
    /// Creates a new instance of <see cref="EventStreamTransferEventArgs{TUserData}"/>.
    /// </summary>
    /// <param name="userData">The user data.</param>
    /// <param name="bytesTransferred">The bytes transferred.</param>
    /// <param name="operation">The last operation.</param>
    public EventStreamTransferEventArgs(TUserData userData, long bytesTransferred, EventStreamOperation operation)
        : base(userData!, bytesTransferred, operation)
    {
    }

    /// <summary>
    /// Gets user data typed object.
    /// </summary>
    /// <value>
    /// The user data.
    /// </value>
    public new TUserData UserData => (TUserData)base.UserData;
}
