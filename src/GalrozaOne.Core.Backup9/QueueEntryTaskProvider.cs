/*
 * Wraps another entry task provider so that its analysis runs on a background fiber while the
 * caller consumes the results. The fiber enumerates the inner provider, raises the per-entry event
 * and pushes each task into a batch queue. The caller's enumerator pulls from that queue, yields
 * each task, and stops once the fiber has set its termination flag and a pull finds nothing. An
 * exception caught on the fiber is rethrown to the consumer wrapped in an AggregateException.
 * PostCopy, PostArchive and disposal are forwarded to the inner provider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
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
using GalrozaOne.Reflection;
using GalrozaOne.Serialization;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

/// <summary>
/// Runs the underlying analysis in background and puts the produced entries into a queue
/// </summary>
/// <seealso cref="IEntryTaskProvider" />
[LightDispose]
internal sealed class QueueEntryTaskProvider : IEntryTaskProvider, IDisposable, IAutoDisposable
{
    /// <summary>
    /// The underlying <see cref="IEntryTaskProvider"/>
    /// </summary>
    private readonly IEntryTaskProvider _entryTaskProvider;

    /// <summary>
    /// The maximum entries that can be queued before a block is formed
    /// </summary>
    private readonly int _maxEntriesInAQueue;

    // analysis

    /// <summary>
    /// Raised for each analyzed entry task
    /// </summary>
    private EventHandler<EntryTaskEventArgs> _entryTaskAnalyzed;

    /// <summary>
    /// Indicates "complete analysis"
    /// </summary>
    private EventHandler _analysisComplete;

    /// <summary>
    /// Initializes a new instance of the <see cref="QueueEntryTaskProvider"/> class.
    /// </summary>
    /// <param name="entryTaskProvider">The entry task provider.</param>
    /// <param name="maxEntriesInAQueue">The maximum entries that can be queued before a block is formed.</param>
    public QueueEntryTaskProvider(IEntryTaskProvider entryTaskProvider, int maxEntriesInAQueue)
    {
        _entryTaskProvider = entryTaskProvider;
        _maxEntriesInAQueue = maxEntriesInAQueue;
    }

    public void AddEntryTaskHandler(EventHandler<EntryTaskEventArgs> handler)
    {
        EventHandler<EntryTaskEventArgs> current, previous = _entryTaskAnalyzed;
        do
        {
            current = previous;
            // Lock-free add: CompareExchange installs the combined delegate only if the field
            // still holds the snapshot taken in current. If another thread changed the field in
            // between, previous receives that newer value, so the loop retries and combines onto
            // it instead of overwriting that thread's change.
            previous = Interlocked.CompareExchange(ref _entryTaskAnalyzed, (EventHandler<EntryTaskEventArgs>)Delegate.Combine(current, handler), current);
        } while (!ReferenceEquals(previous, current));
    }

    public void RemoveEntryTaskHandler(EventHandler<EntryTaskEventArgs> handler)
    {
        EventHandler<EntryTaskEventArgs> current, previous = _entryTaskAnalyzed;
        do
        {
            current = previous;
            // Same compare-exchange retry as in AddEntryTaskHandler, but with Delegate.Remove, so
            // a concurrent add or remove is kept rather than lost.
            previous = Interlocked.CompareExchange(ref _entryTaskAnalyzed, (EventHandler<EntryTaskEventArgs>)Delegate.Remove(current, handler), current);
        } while (!ReferenceEquals(previous, current));
    }

    public void AddFinishedHandler(EventHandler handler)
    {
        EventHandler current, previous = _analysisComplete;
        do
        {
            current = previous;
            // Same retry loop, applied to the completion event field.
            previous = Interlocked.CompareExchange(ref _analysisComplete, (EventHandler)Delegate.Combine(current, handler), current);
        } while (!ReferenceEquals(previous, current));
    }

    public void RemoveFinishedHandler(EventHandler handler)
    {
        EventHandler current, previous = _analysisComplete;
        do
        {
            current = previous;
            // Same retry loop, removing from the completion event field.
            previous = Interlocked.CompareExchange(ref _analysisComplete, (EventHandler)Delegate.Remove(current, handler), current);
        } while (!ReferenceEquals(previous, current));
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void LightDispose(bool disposing)
    {
        Log9.WriteDebug("Exiting QueueEntryTaskProvider");
        // The inner provider is owned by this wrapper, so disposing the wrapper also disposes it.
        _entryTaskProvider.Dispose();
    }

    /// <summary>
    /// Go get entry paths, and generates the tasks
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourceEntryPath">The source entry path.</param>
    /// <param name="destinationFileSystem">The destination file system.</param>
    /// <param name="destinationEntryPath">The destination entry path.</param>
    /// <param name="filterEngine">The filter engine.</param>
    /// <param name="entryBackupState">State of the entry backup.</param>
    /// <param name="selectionSets">The selection sets.</param>
    /// <param name="transferSessionContext">The transfer session context.</param>
    /// <param name="components">The components.</param>
    /// <param name="controller">The backup controller.</param>
    /// <param name="cacheFileSystem">The component system.</param>
    /// <returns>
    /// A list of tasks
    /// </returns>
    public IEnumerable<EntryTask> Analyze(IFileSystem9 sourceFileSystem, EntryPath sourceEntryPath, IFileSystem9 destinationFileSystem, EntryPath destinationEntryPath, FilterEngine9 filterEngine, IEntryBackupState entryBackupState, SelectionSets selectionSets, TransferSessionContext transferSessionContext, BackupComponents components, IBackupController controller, IComponentSystem9 cacheFileSystem)
    {
        // Marks the session as analysed in the background before any work starts on the fiber.
        transferSessionContext.SetBackgroundAnalysis(true);
        var serializer = Serializer.CreateGalrozaOneJsonDataContractSerializer();
        // The cache context is set only when the source file system exposes ICacheFileSystem9 as a
        // service; otherwise this step is skipped.
        if (ServiceProviderUtility.AsService<ICacheFileSystem9>(sourceFileSystem) is { } cacheFileSystem9)
        {
            cacheFileSystem9.SetCacheContext("Background analysis");
        }
        // Each call gets its own queue path, built from a fresh GUID in "N" format (32 hex digits
        // with no dashes), so concurrent analyses do not share a queue. The using block disposes
        // the queue only after the finally below has waited for the fiber, which still pushes into
        // it.
        using (var queue = new BatchQueue9<EntryTask>(EntryPath.Relative(EntryPath.GetNice("EntryTask", false), Guid.NewGuid().ToString("N")), _maxEntriesInAQueue,
            serializer, PersistentFileQueuePackType.Brotli | PersistentFileQueuePackType.GZip, UnitsUtility.days(7),
            UnifiedFileSystem9.CreateLocal()))
        {
            // Shared between the fiber and the consuming loop: terminated signals the end of
            // production, and error carries any failure back to the consumer.
            var terminated = false;
            Exception error = null;
            var thread = Fiber.Start("Background analysis", () =>
            {
                try
                {
                    // queue _entries (from parent provider) first
                    {
                        foreach (var entryTask in _entryTaskProvider.Analyze(sourceFileSystem, sourceEntryPath,
                            destinationFileSystem, destinationEntryPath, filterEngine, entryBackupState, selectionSets,
                            transferSessionContext, components, controller, cacheFileSystem))
                        {
                            // Handlers see each task before it is queued, so they run on the
                            // background fiber and not on the consumer's thread.
                            EventUtility.Raise(_entryTaskAnalyzed, this, new EntryTaskEventArgs(entryTask));
                            queue.Push(entryTask);
                        }
                    }
                    Log9.WriteDebug("Exiting background analyzer");
                }
                catch (Exception e)
                {
                    // The exception is kept rather than rethrown here, because this fiber has no
                    // caller to receive it; the consumer rethrows it later.
                    error = e;
                    Log9.WriteError($"Error in analysis: {e}");
                }
                finally
                {
                    // The completion event is raised before terminated is set, so when the
                    // consumer sees the flag, the event has already fired, whether the analysis
                    // succeeded or failed.
                    EventUtility.Raise(_analysisComplete, this);
                    terminated = true;
                }
            });
            try
            {
                // Time of the last successful pull, used by the inactivity check below.
                var lastUsefulLog = GalrozaOne.Time.Now.DateTimeUtc;
                while (true)
                {
                    EntryTask entryTaskProvided = null;
                    // A pull is always tried before terminated is checked, so tasks still in the
                    // queue are yielded before the loop can exit.
                    if (queue.TryPull(out entryTaskProvided))
                    {
                        lastUsefulLog = GalrozaOne.Time.Now.DateTimeUtc;
                        yield return entryTaskProvided;
                        continue;
                    }
                    if (terminated)
                    {
                        // The original exception becomes the inner exception of the
                        // AggregateException.
                        if (error != null)
                            throw new AggregateException("Error during analysis", error);
                        Log9.WriteDebug("Exiting analyzer");
                        yield break;
                    }
                    // Inactivity check. If the last task arrived at 10:00 and none has arrived by
                    // 10:05:01, the wait is logged once and the timer is reset, so the message
                    // repeats at most every five minutes.
                    if ((GalrozaOne.Time.Now.DateTimeUtc - lastUsefulLog) > UnitsUtility.mn(5))
                    {
                        Log9.WriteDebug("Waiting for analysis entries for more than 5mn");
                        // A fiber that has exited while terminated is still false means its
                        // finally block did not run to the point of setting the flag, so this is
                        // logged as an error.
                        if (thread.HasExited && !terminated)
                            Log9.WriteError("Analysis fiber has exited, no end triggered");
                        lastUsefulLog = GalrozaOne.Time.Now.DateTimeUtc;
                    }
                    // The loop polls instead of blocking, and it pauses for a zero interval
                    // between empty pulls.
                    Fiber.Sleep(0);
                }
            }
            finally
            {
                // wait for thread to be *really* finished
                Fiber.SleepUntil(() => thread.HasExited, UnitsUtility.s(1), UnitsUtility.h(24));
                // The finally also runs when the consumer stops enumerating early and disposes the
                // iterator. In that case the fiber may still be producing, so it is polled every
                // second for up to 24 hours, and it is interrupted if it still has not exited
                // after that.
                if (!thread.HasExited)
                {
                    Log9.WriteDebug("Interrupting QueueEntryTaskProvider background analyzed");
                    thread.Interrupt();
                }
            }
        }
    }

    public void PostCopy(IFileSystem9 destinationFileSystem, EntryPath destinationEntryPath, DateTime sourceEntrySetTime, TransferSessionContext transferContext, TaskCodeCriteria taskCodeCriteria)
    {
        // Forwarded unchanged; this wrapper adds nothing after a copy.
        _entryTaskProvider.PostCopy(destinationFileSystem, destinationEntryPath, sourceEntrySetTime, transferContext, taskCodeCriteria);
    }

    public void PostArchive(IFileSystem9 parentFileSystem, EntryPath parentEntryPath, EntryPath inArchivePath, DateTime sourceEntrySetTime)
    {
        // Forwarded unchanged to the inner provider.
        _entryTaskProvider.PostArchive(parentFileSystem, parentEntryPath, inArchivePath, sourceEntrySetTime);
    }

    public void Dispose()
    {
        // Disposal goes through the LightDispose aspect helper rather than calling the cleanup
        // code directly.
        GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }
}
