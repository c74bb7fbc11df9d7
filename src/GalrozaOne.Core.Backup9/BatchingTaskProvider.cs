/*
 * Wraps another entry task provider and passes archive, copy and dispose calls straight to it, but
 * regroups the tasks its Analyze yields. Non-transfer tasks are yielded at once. Transfer tasks
 * are held back until parallelArchives of them collect, then handed to Preload. Preload asks the
 * source file system to preload their paths in one batch, if that service exists, and rebuilds
 * each task in the order the preload returns them. Because Analyze is an iterator, nothing runs
 * until the caller enumerates it.
 */
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.EntryTaskProvider;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Objects.Configuration;
using System.Collections.Immutable;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;

[LightDispose]
sealed class BatchingTaskProvider(IEntryTaskProvider provider, int parallelArchives = 20) : IEntryTaskProvider, IDisposable, IAutoDisposable
{
    /// <summary>
    /// Disposing this wrapper also disposes the wrapped provider, so this instance owns it.
    /// </summary>
    public void LightDispose(bool _) => provider.Dispose();

    public void PostArchive(IFileSystem9 target, EntryPath targetPath, EntryPath newPath, DateTime sessionStart) => provider.PostArchive(target, targetPath, newPath, sessionStart);

    public void PostCopy(IFileSystem9 target, EntryPath targetPath, DateTime sessionStart, TransferSessionContext sessionContext, TaskCodeCriteria criteria) => provider.PostCopy(target, targetPath, sessionStart, sessionContext, criteria);

    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);

    public IEnumerable<EntryTask> Analyze(IFileSystem9 source, EntryPath sourcePath,
                    IFileSystem9 target, EntryPath targetPath, FilterEngine9 filterEngine, IEntryBackupState backupState, SelectionSets selectionSets, TransferSessionContext sessionContext,
                    BackupComponents components, IBackupController controller, IComponentSystem9 statService)
    {
        // Buffer of pending transfer tasks, emptied after each batch is flushed.
        var parallelTransfers = new List<EntryTask>();
        foreach (var entryTask in provider.Analyze(source, sourcePath, target, targetPath, filterEngine, backupState, selectionSets, sessionContext, components, controller, statService))
        {
            // Holding transfers back means they can be yielded after non-transfer tasks that came
            // later in the wrapped provider's order.
            if (entryTask.Code.IsTransfer())
                parallelTransfers.Add(entryTask);
            else
                yield return entryTask;
            // The check runs after every task, not only after transfers. With the default of 20,
            // the 20th buffered transfer triggers a flush.
            if (parallelTransfers.Count >= parallelArchives)
            {
                foreach (var preloadTask in Preload(source, parallelTransfers))
                    yield return preloadTask;
                parallelTransfers.Clear();
            }
        }
        // Flushes the leftover transfers, fewer than parallelArchives, once the wrapped sequence
        // ends.
        foreach (var preloadTask in Preload(source, parallelTransfers))
            yield return preloadTask;
    }

    static IEnumerable<EntryTask> Preload(IFileSystem9 fileSystem, ICollection<EntryTask> tasks)
    {
        // Keyed by source entry so the paths that come back from preloading can be matched to
        // their tasks.
        var entries = tasks.ToSafeDictionary(_ => _.SourceEntry);
        var entryPaths = entries.Keys.ToImmutableArray();
        // If the file system lacks IBatchFileSystem9 or TryPreload returns null, the original
        // paths are used in their original order.
        var preloadInfo = fileSystem.AsService<IBatchFileSystem9>()?.TryPreload(entryPaths.Select(p => (AnyPath)p), null, null) ?? entryPaths;
        foreach (var entryPath in preloadInfo)
        {
            var entryTask = entries[entryPath];

            // Rebuilds the task with the preloaded path as its source entry and copies every other
            // field unchanged.
            yield return new EntryTask(entryTask.Code, entryPath, entryTask.SourceEntryVersion, entryTask.TargetEntry, entryTask.TargetEntryVersions, entryTask.TargetEntryVersion,
                        entryTask.RetentionRules, entryTask.SessionStart,
                        entryTask.Options, entryTask.TaskCodeCriteria);
        }
    }
}
