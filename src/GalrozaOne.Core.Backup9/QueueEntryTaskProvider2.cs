using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Collections;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.EntryTaskProvider;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.Threading;
using GalrozaOne.Reflection;
using GalrozaOne.Serialization;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

/// <summary>
/// Provides entry tasks from another provider, running its analysis in background
/// and buffering the tasks in queues
/// </summary>
/// <seealso cref="IEntryTaskProvider" />
[LightDispose]
internal sealed class QueueEntryTaskProvider2 : IEntryTaskProvider, IAutoDisposable
{
    /// <summary>
    /// Set of batch queues holding entry tasks
    /// </summary>
    [LightDispose]
    private sealed class BatchQueueSet : IAutoDisposable, IDisposable
    {
        private readonly IFileSystem9 fileSystem9;
        private readonly Serializer serializer;
        private readonly PersistentFileQueuePackType packType;
        private readonly int queueSize;
        private readonly string token;
        private readonly BatchQueue9<EntryTask>?[] queues;
        private uint initialRotation;
        /// <summary>
        /// Protects the access to queues
        /// </summary>
        private readonly ReaderWriterLockSlim queuesLock = new();
        /// <summary>
        /// Starts signalled so the first TryTake probes the queues without waiting for a push.
        /// </summary>
        private readonly ManualResetEventSlim hasData = new(true);

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchQueueSet" /> class.
        /// </summary>
        /// <param name="fileSystem9">The file system9.</param>
        /// <param name="serializer">The serializer.</param>
        /// <param name="captureCount">The capture count.</param>
        /// <param name="queueSize">Size of the queue before being spilled on disk.</param>
        /// <param name="packType">Queue pack type</param>
        public BatchQueueSet(IFileSystem9 fileSystem9, Serializer serializer,
            int captureCount, int queueSize, PersistentFileQueuePackType packType)
        {
            this.fileSystem9 = fileSystem9;
            this.serializer = serializer;
            this.packType = packType;
            this.queueSize = queueSize;
            token = Guid.NewGuid().ToString("N");

            queues = new BatchQueue9<EntryTask>?[captureCount];
        }

        /// <summary>
        /// queues count (always positive)
        /// </summary>
        private int Count()
        {
            return queues.Length;
        }

        private BatchQueue9<EntryTask>? GetQueue(uint i, bool create)
        {
            BatchQueue9<EntryTask>? queue;
            // An upgradable read lets concurrent lookups proceed, and only creation takes the
            // write lock. Queues are created lazily and, once present, are never replaced.
            using (var semaphore = queuesLock.UpgradableReadLockScope())
            {
                if ((queue = queues[i]) == null)
                {
                    // Readers pass create = false, so scanning for data never allocates empty
                    // queues.
                    if (!create)
                        return null;
                    using (semaphore.WriteLock())
                        queues[i] = queue = CreateQueue(serializer, packType, $"{token}-{i}");
                }
            }
            return queue;
        }

        /// <summary>
        /// Creates a queue, always the same for same name
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="packType">Type of the pack.</param>
        /// <param name="name">The name.</param>
        /// <returns>Requested queue</returns>
        private BatchQueue9<EntryTask> CreateQueue(Serializer serializer, PersistentFileQueuePackType packType, string name)
        {
            // The name combines a per-instance GUID token with the index, so two sets never share
            // on-disk queue files.
            var path = EntryPath.Relative(EntryPath.GetNice(nameof(EntryTask)), name);
            // Spilled items are stored on a separate local file system, not on the analyzed one.
            var queue = new BatchQueue9<EntryTask>(path, queueSize, serializer, packType, TimeSpan.FromDays(7), UnifiedFileSystem9.CreateLocal());
            // Any push wakes a taker blocked in TryTake.
            queue.Pushed += (_, _) => hasData.Set();
            return queue;
        }

        void IAutoDisposable.LightDispose(bool disposing)
        {
            // Only queues that were actually created exist to be disposed.
            foreach (var queue in queues.Where(q => q != null))
                queue.SafeDispose();
        }

        // Get index from an entry (null is root, so 0), goes from 1 to Count() - 1
        private uint GetIndex(EntryPath? entryPath)
        {
            // A null entry or a file system without a batch ID goes to queue 0, which TryTake
            // always drains first.
            if (entryPath == null)
                return 0;
            var batchId = fileSystem9.AsService<IBatchFileSystem9>()?.GetBatchID(entryPath);
            if (batchId == null)
                return 0;
            // Spreads batches over queues 1 to Count() - 1 by hashing the batch ID with a
            // rotate-and-xor fold, so every task of one batch lands in the same queue. Example:
            // with a capture count of 5 the hash is taken modulo 4 and shifted by one, giving
            // indices 1 to 4. A capture count of 1 makes the modulus zero and throws, so Add needs
            // at least 2 queues.
            return (uint)(1 + batchId.Aggregate(0U, (hash, c) => uint.RotateLeft(hash, 1) ^ c) % (Count() - 1));
        }

        /// <summary>
        /// Adds a task
        /// </summary>
        /// <param name="entryTask">The entry task.</param>
        public void Add(EntryTask entryTask)
        {
            GetQueue(GetIndex(entryTask.SourceEntry), true)!.Push(entryTask);
        }

        /// <summary>
        /// Takes a task
        /// </summary>
        /// <param name="entryTask">The entry task.</param>
        /// <param name="waitTime">The wait time.</param>
        /// <returns></returns>
        public bool TryTake([NotNullWhen(true)] out EntryTask? entryTask, TimeSpan? waitTime)
        {
            hasData.Wait(waitTime);
            var hasTask = TryTake(out entryTask);
            // if there is no more data, the event is reset until a new push
            hasData.Set(hasTask);
            return hasTask;
        }

        private bool TryTake([NotNullWhen(true)] out EntryTask? stackEntry)
        {
            // fast track for stack
            var queue = GetQueue(0, false);
            if (queue != null)
                if (queue.TryPull(out stackEntry))
                    return true;
            // compute initial rotation to start at a different position each time
            // must not be 0 because 0 is for stack
            var rotation = initialRotation++;
            for (uint o = 1; o < Count(); o++)
            {
                // Walks queues 1 to Count() - 1 once each, starting one step further than the
                // previous call, so no batch queue is favoured over the others. Example: with 5
                // queues and rotation 0, the order is 2, 3, 4, 1; with rotation 1 it is 3, 4, 1,
                // 2.
                long i = 1 + (rotation + o) % (Count() - 1);
                queue = GetQueue((uint)i, false);
                if (queue == null)
                    continue;
                if (queue.TryPull(out stackEntry))
                    return true;
            }
            stackEntry = null;
            return false;
        }

        public void Dispose()
        {
            LightDispose.DisposeSurrogate(this);
        }
    }

    private readonly IEntryTaskProvider entryTaskProvider;
    private readonly int captureCount;
    private readonly int taskPerFile;

    /// <summary>
    /// Occurs when new task is available.
    /// </summary>
    public event EventHandler<EntryTaskEventArgs>? EntryTaskFound;

    /// <summary>
    /// Occurs when there will be no more task available.
    /// </summary>
    public event EventHandler? Finished;

    /// <summary>
    /// Initializes a new instance of the <see cref="QueueEntryTaskProvider2" /> class.
    /// </summary>
    /// <param name="entryTaskProvider">The entry task provider.</param>
    /// <param name="captureCount">Number of internal cache queues</param>
    /// <param name="taskPerFile">Tasks per internal queue file</param>
    public QueueEntryTaskProvider2(IEntryTaskProvider entryTaskProvider, int captureCount, int taskPerFile)
    {
        this.entryTaskProvider = entryTaskProvider;
        this.captureCount = captureCount;
        this.taskPerFile = taskPerFile;
    }

    void IAutoDisposable.LightDispose(bool disposing)
    {
        Log9.WriteDebug("Exiting QueueEntryTaskProvider");
        // Disposing this provider also disposes the wrapped provider.
        entryTaskProvider.Dispose();
    }

    /// <summary>
    /// Enumerates the entry tasks, while the analysis runs in background
    /// </summary>
    /// <returns></returns>
    public IEnumerable<EntryTask> Analyze(IFileSystem9 fileSystem9, [CanBeNull] EntryPath entryPath, IFileSystem9 connectedFileSystem9, [CanBeNull] EntryPath connectedEntryPath, FilterEngine9 filterEngine9, IEntryBackupState? entryBackupState, SelectionSets selectionSets, TransferSessionContext? transferSessionContext, BackupComponents? backupComponents, IBackupController? backupState, IComponentSystem9? componentSystem9)
    {
        // The null-forgiving operator means a null context would throw here, before any background
        // work starts.
        transferSessionContext!.SetBackgroundAnalysis(true);
        var serializer = Serializer.CreateMessagePackSerializer();
        fileSystem9.AsService<ICacheFileSystem9>()?.SetCacheContext("Background analysis");
        var index = new BatchQueueSet(fileSystem9, serializer, captureCount, taskPerFile, PersistentFileQueuePackType.None);
        try
        {
            var exited = false;
            Exception? exception = null;
            var analyzer = Fiber.Start("Background analysis", () =>
            {
                try
                {
                    using (var enumerator = entryTaskProvider.Analyze(fileSystem9, entryPath, connectedFileSystem9,
                               connectedEntryPath, filterEngine9, entryBackupState, selectionSets, transferSessionContext,
                               backupComponents, backupState, componentSystem9)
                           .GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            var entryTask = enumerator.Current;
                            // Listeners are notified before the task is queued, so they see each
                            // task no later than the consumer does.
                            EventUtility.Raise(EntryTaskFound, this, new EntryTaskEventArgs(entryTask));
                            index.Add(entryTask);
                        }
                    }
                    Log9.WriteDebug("Exiting background analyzer");
                }
                catch (Exception e)
                {
                    exception = e;
                    Log9.WriteError($"Error in analysis: {e}");
                }
                finally
                {
                    // Finished is raised on every exit path, whether or not an error occurred, and
                    // before exited is set.
                    EventUtility.Raise(Finished, this);
                    // The consumer loop stops only once this flag is set and a take has come back
                    // empty, so items queued before the end are still delivered.
                    exited = true;
                }
            });
            try
            {
                var lastData = GalrozaOne.Time.Now.DateTimeUtc;
                for (; ; )
                {
                    // The 10-second wait bounds each poll, so exited and the stall check are still
                    // re-examined when no push arrives.
                    if (index.TryTake(out var task, TimeSpan.FromSeconds(10)))
                    {
                        lastData = GalrozaOne.Time.Now.DateTimeUtc;
                        yield return task;
                        continue;
                    }
                    if (exited)
                    {
                        // An analysis failure is rethrown to the enumerating caller, wrapped, but
                        // only after all already queued tasks have been handed out.
                        if (exception != null)
                            throw new AggregateException("Error during analysis", exception);
                        Log9.WriteDebug("Exiting analyzer");
                        yield break;
                    }
                    // Every 5 minutes without data, this only logs; the loop keeps waiting. It
                    // also reports a fiber that ended without reaching its finally block.
                    if (GalrozaOne.Time.Now.DateTimeUtc - lastData > TimeSpan.FromMinutes(5))
                    {
                        Log9.WriteDebug("Waiting for analysis entries for more than 5mn");
                        if (analyzer.HasExited && !exited)
                            Log9.WriteError("Analysis fiber has exited, no end triggered");
                        lastData = GalrozaOne.Time.Now.DateTimeUtc;
                    }
                    Fiber.Sleep(0);
                }
            }
            finally
            {
                // Runs also when the caller stops enumerating early. It waits up to 24 hours for
                // the analyzer to end and then interrupts it, so the queues are not disposed under
                // a running producer.
                Fiber.SleepUntil(() => analyzer.HasExited || exited, TimeSpan.FromSeconds(1), TimeSpan.FromHours(24));
                if (!analyzer.HasExited)
                {
                    Log9.WriteDebug("Interrupting QueueEntryTaskProvider background analyzed");
                    analyzer.Interrupt();
                }
            }
        }
        finally
        {
            // Runs after the analyzer has been waited for or interrupted, releasing the queue
            // files.
            index.SafeDispose();
        }
    }

    /// <summary>
    /// Handles the PostCopy event of the EntryTaskProvider control.
    /// </summary>
    public void PostCopy(IFileSystem9 fileSystem9, EntryPath entryPath, DateTime copyTime, TransferSessionContext transferSessionContext, TaskCodeCriteria taskCode)
    {
        entryTaskProvider.PostCopy(fileSystem9, entryPath, copyTime,
            transferSessionContext, taskCode);
    }

    /// <summary>
    /// Handles the PostArchive event of the EntryTaskProvider control.
    /// </summary>
    public void PostArchive(IFileSystem9 fileSystem9, EntryPath entryPath, EntryPath connectedEntryPath, DateTime archiveTime)
    {
        entryTaskProvider.PostArchive(fileSystem9, entryPath, connectedEntryPath, archiveTime);
    }

    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose()
    {
        LightDispose.DisposeSurrogate(this);
    }
}
