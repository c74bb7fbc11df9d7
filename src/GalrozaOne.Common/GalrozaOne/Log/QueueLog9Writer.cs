using System.Linq;
using GalrozaOne.Activity;
using GalrozaOne.Aspect;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

/// <summary>
/// <see cref="ILog9Writer"/> that uses a write queue: slow to start logging, fast afterwards.
/// When writing to disk, it stores temporary logs to disk (but awfully slower)
/// Log may or may not be ordered
/// </summary>
/// <seealso cref="GalrozaOne.Log.ILog9Writer" />
[LightDispose]
public abstract class QueueLog9Writer : ILog9Writer, IDisposable, IAutoDisposable
{
    private readonly ILog9Writer nestedWriter;
    private readonly TimeSpan flushInterval;
    private readonly int sendSliceSize;

    /// <summary>
    /// Initializes a new instance of the <see cref="QueueLog9Writer" /> class.
    /// </summary>
    /// <param name="writer">The writer to use for the images of the queue.</param>
    /// <param name="flushInterval">The flush interval.</param>
    /// <param name="sendSliceSize">Size of the send slice.</param>
    protected QueueLog9Writer(ILog9Writer writer, TimeSpan flushInterval, int sendSliceSize)
    {
        nestedWriter = writer;
        this.flushInterval = flushInterval;
        this.sendSliceSize = sendSliceSize;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="QueueLog9Writer" /> class, pushing every ten seconds.
    /// </summary>
    protected QueueLog9Writer(ILog9Writer writer, int sendSliceSize) : this(writer, TimeSpan.FromSeconds(10), sendSliceSize)
    {
    }

    /// <inheritdoc />
    public Log9Level MinimumLevel => nestedWriter.MinimumLevel;

    /// <summary>
    /// Created lazily on the first Write, so a writer that is never used never starts a fiber.
    /// </summary>
    private Fiber? fiber;

    /// <inheritdoc />
    public virtual void LightDispose(bool disposing)
    {
        // Signal the fiber to stop, push whatever remains, then wait up to ten minutes before
        // disposing the nested writer.
        if (fiber != null) fiberEnder.SafeDispose();
        PushQueue();
        fiber?.Wait(10.Minutes());
        nestedWriter.Dispose();
    }

    /// <summary>
    /// Starts the queue fiber.
    /// </summary>
    private void StartQueueFiber()
    {
        // The ??= check is not locked, so it relies on Write not racing on the first call.
        fiber ??= Fiber.Start("Queue for " + nestedWriter.GetType().Name, QueueFiber);
    }

    /// <summary>
    /// This object is used to lock read/write operations of the disk queue
    /// </summary>
    private readonly object queueLocker = new();

    /// <inheritdoc />
    public void Write(IEnumerable<Log9Entry> entries)
    {
        StartQueueFiber();
        Enqueue(entries);
    }

    /// <summary>
    /// This ensures that the disk is written at most every <see cref="flushInterval"/>
    /// </summary>
    private readonly FiberEnder fiberEnder = new();

    /// <summary>
    /// Writes log (time interval),
    /// </summary>
    private void QueueFiber()
    {
        // Each pass waits up to flushInterval, and it returns early once the ender is signalled.
        while (true)
            if (!fiberEnder.MustEnd(flushInterval))
                PushQueue();
            else
                break;
    }

    /// <summary>
    /// Pushes the pulled queue.
    /// </summary>
    private void PushQueue()
    {
        // This serializes pushes from the fiber, from Flush and from dispose.
        lock (queueLocker)
        {
            var entries = PullQueue();
            if (entries.Count == 0) return;
            ActivityRegistry.Touch();
            // Duplicate entries are dropped, and the rest is sent in slices of at most
            // sendSliceSize, so 250000 entries with a size of 100000 go out as 3 writes.
            foreach (var slice in entries.Distinct().Chunk(sendSliceSize))
            {
                // A failed slice is retried in smaller pieces, and only what still fails is put
                // back in the queue.
                if (WriteSlice(slice)) continue;
                // an exception occurred, put back into the queue
                Enqueue(SafeEntry(slice));
            }
        }
    }

    /// <summary>
    /// Retries the entries in smaller slices and returns those that still could not be written.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <returns></returns>
    private IEnumerable<Log9Entry> SafeEntry(ICollection<Log9Entry> entries)
    {
        // Entries of any other kind are neither retried nor enqueued again, so they are dropped.
        var details = entries
            .Where(e => e.Kind == Log9Kind.Details);
        // Default entries are retried one at a time, and Details entries are retried through
        // Split(10).
        var rootEntries = entries
            .Where(e => e.Kind == Log9Kind.Default)
            .Chunk(1).SelectMany(SafeSlice)
             .Concat(details.Split(10).SelectMany(SafeSlice))
            .ToArray();
        return rootEntries;
    }

    /// <summary>
    /// Writes the slice and returns the entries that could not be written.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <returns></returns>
    private IEnumerable<Log9Entry> SafeSlice(IReadOnlyCollection<Log9Entry> entries) =>
        WriteSlice(entries) ? Array.Empty<Log9Entry>() : entries;

    /// <summary>
    /// Writes a slice. If it fails, returns false.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <returns></returns>
    private bool WriteSlice(IReadOnlyCollection<Log9Entry> entries)
    {
        if (entries.Count == 0) return true;
        try
        {
            nestedWriter.Write(entries);
            return true;
        }
        catch (Exception e)
        {
            // The failure is logged through Log9, which may route back into this writer.
            Log9.WriteError($"Unhandled exception while writing log queue: {e}");
        }

        return false;
    }

    /// <summary>
    /// Enqueues the specified entries in the specified.
    /// </summary>
    /// <param name="entries">The entries.</param>
    protected abstract void Enqueue(IEnumerable<Log9Entry> entries);

    /// <summary>
    /// Pulls the queue. Allows for re-ordering if needed
    /// </summary>
    /// <returns></returns>
    protected abstract IReadOnlyCollection<Log9Entry> PullQueue();

    /// <inheritdoc />
    public void Flush() => PushQueue();

    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
}
