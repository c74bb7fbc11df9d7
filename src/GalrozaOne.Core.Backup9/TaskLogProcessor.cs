/*
 * Implements an entry task processor that copies, archives and deletes nothing: each processed
 * entry only produces one debug log line naming its task and its source and destination paths.
 */
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.EntryTaskProcessor;
using GalrozaOne.Core.Backup9.Retention;
using GalrozaOne.Core.Log;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
// ReSharper disable SuggestBaseTypeForParameter

/// <summary>
/// Entry processor that only logs the tasks
/// </summary>
sealed class TaskLogProcessor : IEntryTaskProcessor, IDisposable
{
    public void Dispose()
    {
    }

    #region IEntryProcessor

    /// <summary>
    /// Only taskCode and the two entry paths are read; the file systems, version events, retention
    /// inputs and callbacks are ignored, and postCopyHandler is not invoked here.
    /// </summary>
    public void Process(TaskCode taskCode,
        IFileSystem9 sourceFileSystem, EntryPath sourceEntryPath, EntryVersionEvent sourceVersionEvent,
        IFileSystem9 destinationFileSystem, EntryPath destinationEntryPath, ICollection<EntryVersionEvent> destinationVersionEvents,
        DateTime backupSessionDateTime, IReadOnlyCollection<RetentionRule> retentionRuleSet, RetentionPlan retentionPlan, DateTimeOffset retentionDateTime,
        IBackupController? backupController, PostCopy postCopyHandler,
        TransferSessionContext sessionContext, Event9TransferMode? forcedTransferMode = default,
        OnTransferError? onTransferError = null, IComponentSystem9? componentSystem = null, EntryTaskOptions entryTaskOptions = EntryTaskOptions.None, TaskCodeCriteria taskCodeCriteria = TaskCodeCriteria.Default)
    {
        // The label is Transfer's text if set, else Archive's, else "(none)", right-padded to 10
        // characters so paths line up.
        Log9.WriteDebug((object)"{0} {1} --> {2}", (taskCode.Transfer?.ToString() ?? taskCode.Archive?.ToString() ?? "(none)").PadRight(10), sourceEntryPath, destinationEntryPath);
    }

    /// <summary>
    /// The class keeps no state, so Abort, End and Flush have nothing to do.
    /// </summary>
    public void Abort()
    {
    }

    public void End()
    {
    }

    public void Flush()
    {
    }

    #endregion
}
