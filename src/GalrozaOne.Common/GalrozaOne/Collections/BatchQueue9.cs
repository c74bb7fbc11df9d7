using GalrozaOne.Aspect;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9;
using GalrozaOne.Reflection;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Collections;

/// <summary>
/// Maps a big queue onto a queue of arrays
/// </summary>
/// <typeparam name="TItem">The type of the item.</typeparam>
[LightDispose]
public class BatchQueue9<TItem> : IAutoDisposable, IDisposable
{
    /// <summary>
    /// The batch size
    /// </summary>
    private readonly int batchSize;
    /// <summary>
    /// queue for items being pushed. When reaching <see cref="batchSize"/>, it's dumped into <see cref="persistentFileQueue"/>
    /// </summary>
    private readonly Queue<TItem> pushingQueue = new();
    /// <summary>
    /// queue for items being pulled. When empty, next persistent item is read
    /// </summary>
    private Queue<TItem> pullingQueue = new();
    /// <summary>
    /// Underlying queue for batches
    /// </summary>
    private readonly PersistentFileQueue9<TItem[]> persistentFileQueue;
    /// <summary>
    /// Event signaling items have been pushed
    /// </summary>
    private readonly AutoResetEvent gotSomethingEvent;
    /// <summary>
    /// Global queue lock
    /// </summary>
    private readonly object queueLock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="BatchQueue9{TItem}" /> class.
    /// </summary>
    /// <param name="relativePath">The relative path.</param>
    /// <param name="batchSize">Size of the batch.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="pack">The pack mode.</param>
    /// <param name="siblingsLifeTime">The siblings life time. Null to persist, 0 for no sibling.</param>
    public BatchQueue9(EntryPath relativePath, int batchSize = 100, Serializer serializer = null, PersistentFileQueuePackType pack = PersistentFileQueuePackType.GZip, TimeSpan? siblingsLifeTime = default, IFileSystem9 fileSystem = null)
    {
        // Items are buffered in memory until batchSize of them exist, then written to disk as one
        // array.
        this.batchSize = batchSize;
        serializer ??= Serializer.CreateNewtonSoftJsonSerializer();
        fileSystem ??= UnifiedFileSystem9.Local;
        // The directory lies under the temp root; siblingsLifeTime controls cleanup of sibling
        // directories.
        var fullPath = fileSystem.GetCleanedDirectoryEntry(fileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetTempDirectory(), relativePath, siblingsLifeTime);
        persistentFileQueue = new PersistentFileQueue9<TItem[]>(fullPath.Name, serializer, fileSystem, directory: fullPath.GetParent(), pack: pack, createDirectory: true);
        // The event and forwarding are created only when the disk queue can notify; otherwise
        // gotSomethingEvent stays null.
        if (!persistentFileQueue.HasNotifications)
            return;
        // if has notification, queue global event to ours
        gotSomethingEvent = new AutoResetEvent(true);
        persistentFileQueue.Pushed += persistentFileQueue_Pushed;
    }

    /// <summary>
    /// Occurs when a new item is pushed
    /// </summary>
    public event EventHandler Pushed;

    void IAutoDisposable.LightDispose(bool disposing)
    {
        // Clearing first drops both in-memory and persisted items before the disk queue is
        // disposed.
        Reset();
        persistentFileQueue.SafeDispose();
    }

    /// <summary>
    /// Resets this queue to its initial state.
    /// </summary>
    private void Reset()
    {
        lock (queueLock)
        {
            pushingQueue.Clear();
            pullingQueue.Clear();
            persistentFileQueue?.Clear();
        }

    }

    /// <summary>
    /// Pushes the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    public void Push(TItem item)
    {
        lock (queueLock)
        {
            this.pushingQueue.Enqueue(item);
            // Raised inside the lock, so handlers run while it is held.
            Pushed.Raise(this);
            // if there are not enough items, return
            if (this.pushingQueue.Count < batchSize)
                return;
            // create a batch
            var persistentFileQueue = this.persistentFileQueue;
            var pushingQueue = this.pushingQueue;
            var index = 0;
            // The batch is copied out before the clear so that the persisted array is not affected
            // by it.
            var arrayItems = new TItem[pushingQueue.Count];
            foreach (var arrayItem in pushingQueue)
                arrayItems[index++] = arrayItem;
            persistentFileQueue.Push(arrayItems);
            this.pushingQueue.Clear();
        }
    }

    /// <summary>
    /// Tries the pull.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns></returns>
    public bool TryPull(out TItem item)
    {
        lock (queueLock)
        {
            // Disk batches are read before pending pushes, preserving order for items already
            // persisted.
            if (pullingQueue.Count == 0)
            {
                if (persistentFileQueue.TryPull(out var batchItems, null, true))
                {
                    // consume signal so we don't block in Pull()
                    gotSomethingEvent?.Reset();
                    pullingQueue = new Queue<TItem>(batchItems);
                }
            }
            if (pullingQueue.Count > 0)
            {
                item = pullingQueue.Dequeue();
                return true;
            }
            // An incomplete batch still in memory is served once disk and pull queues are empty.
            if (pushingQueue.Count > 0)
            {
                item = pushingQueue.Dequeue();
                return true;
            }

            item = default;
            return false;
        }
    }

    /// <summary>
    /// Pulls the specified item.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    public TItem Pull()
    {
        // Non-blocking: throws at once when nothing is available.
        if (TryPull(out var item))
            return item;
        throw new InvalidOperationException();
    }

    private void persistentFileQueue_Pushed(object sender, EventArgs e)
    {
        // Set before the Pushed event is raised, so a waiter sees the signal.
        gotSomethingEvent.Set();
        Pushed.Raise(this);
    }

    public void Dispose() => LightDispose.DisposeSurrogate(this);
}
