/*
 * Runs backup entry transfers and archives concurrently by wrapping each call to the base class's
 * TransferEntry or ArchiveEntry in a closure and pushing it onto one shared parallel queue, so the
 * Process and On methods return before that work is done. Flush, End and Abort pass straight
 * through to the queue. Disposing first ends the queue, then releases the workers' run handle and
 * the queue itself. Replacing a target is refused outright, since queued work gives no ordering.
 */
using System;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.Retention;
using GalrozaOne.Core.Log;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Impl;

internal sealed class ParallelEntryTaskProcessor : EntryTaskProcessorBase
{
    private readonly EnqueueParallelContext<Action> parallelContext;

    private readonly IDisposable runHandle;

    public ParallelEntryTaskProcessor(int parallelism)
    {
        // Work items are plain Actions and each worker only invokes what it dequeues, so all
        // transfer and archive logic lives in the closures pushed below.
        parallelContext = new EnqueueParallelContext<Action>((Action t) =>
        {
            t();
        }, 10);
        // Workers start here with the requested parallelism; the returned handle is kept so
        // disposal can release them.
        runHandle = parallelContext.Run(false, parallelism);
    }

    protected override void LightDispose(bool disposing)
    {
        // End is called before the run handle and queue are released, so the queue is ended while
        // its workers still exist.
        End();
        runHandle.Dispose();
        parallelContext.TryDispose();
    }

    public override void Abort()
    {
        parallelContext.Abort();
    }

    public override void End()
    {
        Log9.WriteDebug("Ending ParallelEntryTaskProcessor");
        parallelContext.End();
        Log9.WriteDebug("Ended ParallelEntryTaskProcessor");
    }

    public override void Flush()
    {
        parallelContext.Flush();
    }

    protected override void ProcessTransfer(Event9Transfer transfer, IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryVersionEvent versionEvent, IFileSystem9 targetFileSystem, EntryPath targetPath, System.Collections.Generic.ICollection<EntryVersionEvent> versionEvents, DateTime time, System.Collections.Generic.IReadOnlyCollection<RetentionRule> retentionRules, RetentionPlan retentionPlan, DateTimeOffset offset, IBackupController controller, PostCopy postCopy, TransferSessionContext session, Event9TransferMode? transferMode, OnTransferError onError, IComponentSystem9 componentSystem, EntryTaskOptions taskOptions, TaskCodeCriteria criteria)
    {
        // The closure captures every argument by reference and runs later on a worker, so
        // collections such as versionEvents are read when the work runs, not when it is pushed.
        parallelContext.Push(delegate
        {
            TransferEntry(transfer, sourceFileSystem, sourcePath, versionEvent, targetFileSystem, targetPath, versionEvents, time, retentionRules, retentionPlan, offset, controller, postCopy, session, transferMode, onError, componentSystem, taskOptions, criteria);
        });
    }

    protected override void OnArchiveEntry(Event9Archive archive, IFileSystem9 sourceFileSystem, EntryPath sourcePath, System.Collections.Generic.ICollection<EntryVersionEvent> versionEvents, DateTime time, EntryVersionEvent versionEvent, System.Collections.Generic.IReadOnlyCollection<RetentionRule> retentionRules, RetentionPlan retentionPlan, DateTimeOffset offset, IBackupController controller, TransferSessionContext session)
    {
        EnqueueArchive(archive, sourceFileSystem, sourcePath, versionEvents, time, versionEvent, retentionRules, retentionPlan, offset, controller, session);
    }

    private void EnqueueArchive(Event9Archive archive, IFileSystem9 sourceFileSystem, EntryPath sourcePath, System.Collections.Generic.ICollection<EntryVersionEvent> versionEvents, DateTime time, EntryVersionEvent versionEvent, System.Collections.Generic.IReadOnlyCollection<RetentionRule> retentionRules, RetentionPlan retentionPlan, DateTimeOffset offset, IBackupController controller, TransferSessionContext session)
    {
        // A null source path queues no archive work and only flushes the queue.
        if (sourcePath == null)
        {
            parallelContext.Flush();
            return;
        }

        parallelContext.Push(delegate
        {
            ArchiveEntry(archive, sourceFileSystem, sourcePath, versionEvents, time, versionEvent, retentionRules, retentionPlan, offset, controller, session);
        });
    }

    protected override void OnReplaceTarget(IFileSystem9 fileSystem, EntryPath sourcePath, EntryPath targetPath, IBackupController controller)
    {
        // Every call throws, because queued entries may finish in any order.
        throw new InvalidOperationException("Replace relies on specific order which parallel mode can't provide");
    }
}
