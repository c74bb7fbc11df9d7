using System.Runtime.CompilerServices;
using GalrozaOne.Aspect;
using GalrozaOne.Events;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// This is a scope, that is by a «using», on which
/// reads and writes can be counted.
/// </summary>
[LightDispose]
public class AuditScope : IAutoDisposable
{
    private readonly IAuditFileSystem9? fileSystem;
    private readonly int fiberID;
    private readonly string readID;
    private readonly string writeID;
    private readonly object globalLock = new();

    /// <summary>
    /// A null file system is accepted; the scope then subscribes to nothing and all counters stay
    /// at their initial values.
    /// </summary>
    private AuditScope(IAuditFileSystem9? fileSystem)
    {
        this.fileSystem = fileSystem;
        // A new GUID per scope keeps the fiber-context keys of nested or concurrent scopes from
        // colliding.
        var uniqueID = $"AuditScope-{Guid.NewGuid():N}";
        readID = $"{uniqueID}-Read";
        writeID = $"{uniqueID}-Write";
        if (fileSystem is not null)
        {
            fileSystem.DataRead += OnDataRead;
            fileSystem.DataWritten += OnDataWritten;
        }

        // Only events raised from the fiber that created the scope are counted fiber-locally and
        // re-raised.
        fiberID = Fiber.Current.ID;
    }

    /// <summary>
    /// Gets the data written globally.
    /// </summary>
    /// <value>
    /// The data written globally for that FS.
    /// </value>
    public IOEvent GlobalWritten
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the data read globally.
    /// </summary>
    /// <value>
    /// The data read globally for that FS.
    /// </value>
    public IOEvent GlobalRead
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the data written within current thread
    /// </summary>
    /// <value>
    /// The data written within current thread.
    /// </value>
    public IOEvent FiberLocalWritten
    {
        // An absent entry reads as IOEvent.None, so the first addition starts from an empty event.
        get => (IOEvent?)FiberContext.GetData(writeID) ?? IOEvent.None;
        private set => FiberContext.SetData(writeID, value);
    }

    /// <summary>
    /// Gets the data read within current thread
    /// </summary>
    /// <value>
    /// The data read within current thread.
    /// </value>
    public IOEvent FiberLocalRead
    {
        get => (IOEvent?)FiberContext.GetData(readID) ?? IOEvent.None;
        private set => FiberContext.SetData(readID, value);
    }

    /// <summary>
    /// Unsubscribing stops the file system from holding this scope alive, and deleting the keys
    /// clears this scope's fiber-context entries.
    /// </summary>
    void IAutoDisposable.LightDispose(bool OnMainThread)
    {
        if (fileSystem is not null)
        {
            fileSystem.DataRead -= OnDataRead;
            fileSystem.DataWritten -= OnDataWritten;
        }

        FiberContext.DeleteData(readID);
        FiberContext.DeleteData(writeID);
    }

    /// <summary>
    /// The event handler for data write on the FS
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="IOEventArgs"/> instance containing the event data.</param>
    private void OnDataWritten(object? sender, IOEventArgs e)
    {
        // The global totals count every fiber; the fiber-local ones and the listeners only the
        // owning fiber.
        lock (globalLock)
            GlobalWritten += e.IOEvent;
        if (e.FiberID != fiberID) return;
        FiberLocalWritten += e.IOEvent;
        // Listeners are notified after both counters are updated, so they observe the new totals.
        DataWritten.Raise(sender, e);
    }

    /// <summary>
    /// The event handler for data write on the FS
    /// </summary>
    public EventHandler<IOEventArgs>? DataWritten;

    /// <summary>
    /// The event handler for data read on the FS
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="IOEventArgs"/> instance containing the event data.</param>
    private void OnDataRead(object? sender, IOEventArgs e)
    {
        lock (globalLock)
            GlobalRead += e.IOEvent;
        if (e.FiberID != fiberID) return;
        FiberLocalRead += e.IOEvent;
        DataRead.Raise(sender, e);
    }

    /// <summary>
    /// The event handler for data read on the FS
    /// </summary>
    public EventHandler<IOEventArgs>? DataRead;

    /// <summary>
    /// Creates a new audit scope.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <returns>An audit scope instance</returns>
    public static AuditScope New(IFileSystem9 fileSystem) => new(fileSystem.AsService<IAuditFileSystem9>());

    /// <inheritdoc />
    public void Dispose() => LightDispose.DisposeSurrogate(this);
}
