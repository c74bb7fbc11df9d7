using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using GalrozaOne.Aspect;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;

namespace GalrozaOne.Collections;

/// <summary>
/// A Queue that contains some memory, and is backed with file
/// </summary>
/// <typeparam name="TItem">The type of the item.</typeparam>
[LightDispose]
public class Queue9<TItem> : IAutoDisposable, IDisposable
{
    private readonly int _memoryQueueSize;

    private readonly Queue<TItem> _memoryQueue = new();

    private readonly PersistentFileQueue9<TItem> _fileQueue;

    private readonly object _syncRoot = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="Queue9{TItem}"/> class.
    /// </summary>
    /// <param name="relativePath">The relative path.</param>
    /// <param name="memoryQueueSize">Size of the memory queue.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="siblingsLifeTime">Deletion for old siblings.</param>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="pack">The way to pack files.</param>
    /// <param name="useQueue">if set to <c>true</c> uses a queue.</param>
    public Queue9(EntryPath relativePath, int memoryQueueSize = 100, Serializer? serializer = default, TimeSpan? siblingsLifeTime = default, IFileSystem9? fileSystem = default, PersistentFileQueuePackType pack = PersistentFileQueuePackType.None, bool useQueue = true)
    {
        _memoryQueueSize = memoryQueueSize;
        // Defaults to the Newtonsoft JSON serializer when none is given.
        serializer ??= Serializer.CreateNewtonSoftJsonSerializer(false);

        fileSystem ??= UnifiedFileSystem9.Local;
        var fileSystemTempDirectory = fileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetSpoolDirectory();
        // The spool folder is resolved per file system; siblings older than siblingsLifeTime are
        // cleaned while getting this directory.
        var queueFileSystemDirectory = fileSystem.GetCleanedDirectoryEntry(fileSystemTempDirectory, relativePath, siblingsLifeTime);
        _fileQueue = new(queueFileSystemDirectory.Name, serializer, fileSystem, parentDirectory: queueFileSystemDirectory.GetParent(), pack: pack, useQueue: useQueue);
    }

    /// <summary>
    /// Clears before disposing the file queue so spilled items are removed from disk.
    /// </summary>
    void IAutoDisposable.LightDispose(bool explicitDispose)
    {
        Clear();
        _fileQueue.SafeDispose();
    }

    /// <summary>
    /// Clears this queue.
    /// </summary>
    public void Clear()
    {
        lock (_syncRoot)
        {
            _memoryQueue?.Clear();
            _fileQueue?.Clear();
        }
    }

    /// <summary>
    /// Pushes an item in queue.
    /// </summary>
    /// <param name="item">The item.</param>
    public void Push(TItem item)
    {
        lock (_syncRoot)
        {
            // The newest items stay in memory; once the count passes memoryQueueSize the oldest
            // are spilled, e.g. with size 100, the 101st push moves the first item to disk.
            _memoryQueue.Enqueue(item);
            while (_memoryQueue.Count > _memoryQueueSize)
            {
                // memory queue is full: unstack an other item
                var unstacked = _memoryQueue.Dequeue();
                // Spilled items are always older than anything still in memory, which is why
                // TryPull reads the file queue first.
                _fileQueue.Push(unstacked);
            }
        }
    }

    /// <summary>
    /// Tells whether this queue is empty
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this queue is empty; otherwise, <c>false</c>.
    /// </returns>
    public bool IsEmpty()
    {
        lock (_syncRoot)
        {
            if (_memoryQueue.Count != 0)
                return false;
            // Memory is checked first because it is cheaper than asking the file queue.
            return _fileQueue.IsEmpty();
        }
    }

    /// <summary>
    /// Tries to pull the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>
    ///   <c>true</c> if there was an item; otherwise <c>false</c>.
    /// </returns>
    public bool TryPull(out TItem item)
    {
        lock (_syncRoot)
        {
            // get from file system
            if (_fileQueue.TryPull(out item, oldestFirst: true))
                return true;
            if (_memoryQueue.Count == 0)
            {
                item = default!;
                return false;
            }
            // Only reached when disk is empty, so memory items come out in push order.
            item = _memoryQueue.Dequeue();
            return true;
        }
    }

    /// <summary>
    /// Pulls the specified item
    /// Assumes that an item is available
    /// </summary>
    /// <returns>item</returns>
    /// <exception cref="InvalidOperationException">No item available</exception>
    public TItem Pull()
    {
        if (TryPull(out var item))
            return item;
        // Thrown when both memory and disk are empty.
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Dispose via method, if so nothing left to do
    /// </summary>
    public void Dispose()
        => this.DisposeSurrogate();
}
