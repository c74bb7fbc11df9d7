namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// A C# event can only be raised by its declaring type; OnDataWrittenWithHandler lets outside
    /// code raise DataWritten through this interface.
    /// </summary>
    public interface IAuditFileSystem9
    {
        /// <summary>
        /// Occurs when data has been written to this instance.
        /// </summary>
        event EventHandler<IOEventArgs> DataWritten;

        /// <summary>
        /// Occurs when data has been read from this instance.
        /// </summary>
        event EventHandler<IOEventArgs> DataRead;

        /// <summary>
        /// Called when data has been written.
        /// Same as OnDataWritten, but does actually use DataWritten event and so ensures it is monitored, not limited to OO
        /// </summary>
        /// <param name="args">The <see cref="IOEventArgs"/> instance containing the event data.</param>
        void OnDataWrittenWithHandler(IOEventArgs args);
    }
}
