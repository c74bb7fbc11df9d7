/*
 * Backup-specific handlers for the shared entry-task processing base, which decides when each one
 * runs. A transfer is logged at debug level and then passed to the base's TransferEntry with every
 * argument unchanged. An archive request goes to ArchiveEntry unless the destination path is null.
 * A target replacement is logged and then handed to ReplaceEntryIfNotInterrupted together with the
 * controller. The class keeps no state of its own, so any shared data or call order comes from the
 * base class.
 */
using System;
using System.Collections.Generic;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.Retention;
using GalrozaOne.Core.Log;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;

internal class BackupTaskProcessor : EntryTaskProcessorBase
{
    protected override void ProcessTransfer(Event9Transfer run, IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryVersionEvent sourceVersion, IFileSystem9 destinationFileSystem, EntryPath destinationPath, ICollection<EntryVersionEvent> destinationVersions, DateTime now, IReadOnlyCollection<RetentionRule> retentionRules, RetentionPlan retentionPlan, DateTimeOffset sessionDate, IBackupController controller, PostCopy postCopy, TransferSessionContext sessionContext, Event9TransferMode? transferMode, OnTransferError onTransferError, IComponentSystem9 componentSystem, EntryTaskOptions options, TaskCodeCriteria codeCriteria)
    {
        Log9.WriteDebug($"TaskProcessor: copying {sourcePath.ToPlatformOrUri()}");
        TransferEntry(run, sourceFileSystem, sourcePath, sourceVersion, destinationFileSystem, destinationPath, destinationVersions, now, retentionRules, retentionPlan, sessionDate, controller, postCopy, sessionContext, transferMode, onTransferError, componentSystem, options, codeCriteria);
    }

    protected override void OnArchiveEntry(Event9Archive run, IFileSystem9 destinationFileSystem, EntryPath destinationPath, ICollection<EntryVersionEvent> destinationVersions, DateTime now, EntryVersionEvent destinationReferenceVersion, IReadOnlyCollection<RetentionRule> retentionRules, RetentionPlan retentionPlan, DateTimeOffset sessionDate, IBackupController controller, TransferSessionContext sessionContext)
    {
        // With no destination path the archive step ends here, without logging or an error.
        // Otherwise every argument reaches ArchiveEntry untouched.
        if (destinationPath == null)
        {
            return;
        }
        ArchiveEntry(run, destinationFileSystem, destinationPath, destinationVersions, now, destinationReferenceVersion, retentionRules, retentionPlan, sessionDate, controller, sessionContext);
    }

    protected override void OnReplaceTarget(IFileSystem9 fileSystem, EntryPath oldPath, EntryPath newPath, IBackupController controller)
    {
        // The message names newPath first and oldPath second, but the helper receives them in the
        // order oldPath, newPath, so keep the two consistent when changing either.
        Log9.WriteDebug($"TaskProcessor: replacing {newPath.ToPlatformOrUri()} with {oldPath.ToPlatformOrUri()}");
        EntryTaskProcessorBase.ReplaceEntryIfNotInterrupted(fileSystem, oldPath, newPath, controller);
    }
}
