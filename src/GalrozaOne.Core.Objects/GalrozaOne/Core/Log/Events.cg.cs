/*
 * Registers one English display text for each log event of the catalog, through a single static
 * method that calls AddDescription once per event with the language tag "en" first. The calls form
 * one fixed block, grouped by event name. The order is: transfer assessment events (start kinds,
 * legacy and per-operation end outcomes, selection sets, targets, cache, snapshot, timeouts and
 * configuration errors), then per-entry outcomes (not processed, then processed), then quota,
 * administration, setup and server supervision events. Most calls pass only the language and a
 * text. The Open variants add a relative path and a title, and a few texts carry brace tokens such
 * as {literal} or a bare {}.
 */
using GalrozaOne.Log;

namespace GalrozaOne.Core.Log;

public static partial class Event9
{
    /// <summary>
    /// Private, parameterless and returning nothing, so only code inside Event9 can run it. It
    /// reads no input and keeps no local state; its whole effect is the sequence of AddDescription
    /// calls, each given literal strings. Every call uses the same "en" tag, so this method
    /// supplies a single language. Texts for another language would need their own calls with a
    /// different tag. Running the method twice repeats every call with identical arguments. What
    /// that does depends entirely on AddDescription.
    /// </summary>
    static void RegisterEventDescriptions()
    {
        // Start events: the root gets the generic word "transfer", and each child narrows it by
        // operation kind. For example, TransferAssessmentStartBackup reads "backup" and its child
        // TransferAssessmentStartBackupManual reads "manual backup". When adding a kind, keep the
        // child text as the parent text plus a qualifier, as the existing entries do.
        TransferAssessmentStart.AddDescription("en", "transfer");
        // Backup children come in three kinds: manual, scheduled and continuous. Each reuses the
        // word "backup" with its qualifier in front.
        TransferAssessmentStartBackup.AddDescription("en", "backup");
        TransferAssessmentStartBackupManual.AddDescription("en", "manual backup");
        TransferAssessmentStartBackupScheduled.AddDescription("en", "scheduled backup");
        TransferAssessmentStartBackupContinuous.AddDescription("en", "continuous backup");
        // Restore children name where the restore was started from, agent or console, as a
        // parenthesised suffix on "restore".
        TransferAssessmentStartRestore.AddDescription("en", "restore");
        TransferAssessmentStartRestoreAgent.AddDescription("en", "restore (agent)");
        TransferAssessmentStartRestoreConsole.AddDescription("en", "restore (console)");
        // The only start text written with capital letters; the rest of this method uses lower
        // case throughout.
        TransferAssessmentStartSmartRestoreCheck.AddDescription("en", "Smart Restore Check");
        // Synchronization is described as "server to server replication". Its three children add a
        // direction: one-way unlocked, one-way and two-way.
        TransferAssessmentStartSynchronization.AddDescription("en", "server to server replication");
        TransferAssessmentStartSynchronizationOneWayUnlocked.AddDescription("en", "one-way unlocked server to server replication");
        TransferAssessmentStartSynchronizationOneWay.AddDescription("en", "one-way server to server replication");
        TransferAssessmentStartSynchronizationTwoWay.AddDescription("en", "two-way server to server replication");
        // Check, quota and purge starts describe account-level operations rather than file
        // transfers. Their texts are an account check, a full measure of used space, and removal
        // of versions past retention.
        TransferAssessmentStartCheck.AddDescription("en", "account check");
        TransferAssessmentStartQuota.AddDescription("en", "full measure of account used space");
        TransferAssessmentStartPurge.AddDescription("en", "removal of out-of-retention delay versions");
        // Legacy end block: its texts match the per-operation end blocks further down almost word
        // for word, so a wording change usually has to be made in both places.
        TransferAssessmentLegacyEnd.AddDescription("en", "transfer ended");
        // Finished, UserInterrupted and ScheduleTimeOut are siblings of Failure, so each describes
        // an ending that is not filed under a failure cause.
        TransferAssessmentLegacyEndFinished.AddDescription("en", "transfer finished");
        TransferAssessmentLegacyEndUserInterrupted.AddDescription("en", "the transfer was interrupted at user request");
        TransferAssessmentLegacyEndScheduleTimeOut.AddDescription("en", "the transfer was stopped because of time out");
        // Failure carries the same text as its parent, "transfer ended". The specific cause is
        // worded only in its children: Locked, Script, Connection, Disabled and OtherBackup.
        TransferAssessmentLegacyEndFailure.AddDescription("en", "transfer ended");
        // Locked children name why the account was locked, maintenance or integration, appended to
        // the parent text "account was locked".
        TransferAssessmentLegacyEndFailureLocked.AddDescription("en", "account was locked");
        TransferAssessmentLegacyEndFailureLockedMaintenance.AddDescription("en", "account was locked for maintenance");
        TransferAssessmentLegacyEndFailureLockedIntegration.AddDescription("en", "account was locked for integration");
        // Legacy script failures split by operation and then by phase. Backup has start, end and
        // file-error children; restore has start and end children, with no file-error variant.
        TransferAssessmentLegacyEndFailureScript.AddDescription("en", "user script error");
        TransferAssessmentLegacyEndFailureScriptBackup.AddDescription("en", "backup user script error");
        TransferAssessmentLegacyEndFailureScriptBackupStart.AddDescription("en", "backup start user script error");
        TransferAssessmentLegacyEndFailureScriptBackupEnd.AddDescription("en", "backup end user script error");
        TransferAssessmentLegacyEndFailureScriptBackupFileError.AddDescription("en", "backup file error user script error");
        TransferAssessmentLegacyEndFailureScriptRestore.AddDescription("en", "backup user script error");
        TransferAssessmentLegacyEndFailureScriptRestoreStart.AddDescription("en", "restore start user script error");
        TransferAssessmentLegacyEndFailureScriptRestoreEnd.AddDescription("en", "restore end user script error");
        // Connection children separate the server connection from the connection to a local
        // replication target.
        TransferAssessmentLegacyEndFailureConnection.AddDescription("en", "connection error");
        TransferAssessmentLegacyEndFailureConnectionServer.AddDescription("en", "server connection error");
        TransferAssessmentLegacyEndFailureConnectionLocal.AddDescription("en", "connection error to local replication target");
        TransferAssessmentLegacyEndFailureDisabled.AddDescription("en", "account is disabled");
        // OtherBackup is worded as "another transfer is in progress", not limited to backups.
        TransferAssessmentLegacyEndFailureOtherBackup.AddDescription("en", "another transfer is in progress");
        // NoSelection, NoEnd and OtherLock hang directly under LegacyEnd, next to Finished and
        // Failure, not under Failure.
        TransferAssessmentLegacyEndNoSelection.AddDescription("en", "no files were selected for operation");
        TransferAssessmentLegacyEndNoEnd.AddDescription("en", "no end signal was sent");
        TransferAssessmentLegacyEndOtherLock.AddDescription("en", "another operation requested access to account");
        // Two selection set events: one names the sets involved, the other the set currently being
        // processed.
        TransferAssessmentSelectionSetsInvolved.AddDescription("en", "selection sets");
        TransferAssessmentSelectionSetsProcessed.AddDescription("en", "current selection set");
        // Target events: online with a server child, local volume and local path, then conditions
        // about the local target. These are a missing target, disk first backup, restore from
        // disk, and a replication volume that could not be found.
        TransferAssessmentTargetOnline.AddDescription("en", "online");
        TransferAssessmentTargetOnlineServer.AddDescription("en", "server");
        TransferAssessmentTargetLocalVolume.AddDescription("en", "local volume");
        TransferAssessmentTargetLocalPath.AddDescription("en", "local path");
        TransferAssessmentTargetNoLocal.AddDescription("en", "no local target specified");
        TransferAssessmentTargetDiskFirstBackup.AddDescription("en", "disk first backup");
        TransferAssessmentTargetDiskRestore.AddDescription("en", "restore from disk");
        TransferAssessmentTargetVolumeNotFound.AddDescription("en", "local replication target volume was not found");
        // Cache events distinguish (re)creating the local cache from using an existing one.
        TransferAssessmentDirectoryCacheReset.AddDescription("en", "(re)creating local cache");
        TransferAssessmentDirectoryCacheActive.AddDescription("en", "using local cache");
        // The snapshot event's text is the generic "snapshot information".
        TransferAssessmentSnapshotContentRaw.AddDescription("en", "snapshot information");
        // Per-operation end block: a generic End, then one sub-block each for Backup, Restore and
        // Synchronization. Check, Quota and Purge each close with a single entry.
        TransferAssessmentEnd.AddDescription("en", "transfer ended");
        // Backup end mirrors the legacy end entries one for one. Its script children drop the
        // Backup infix because they already sit under Backup, giving ScriptStart, ScriptEnd and
        // ScriptFileError.
        TransferAssessmentEndBackup.AddDescription("en", "transfer ended");
        TransferAssessmentEndBackupFinished.AddDescription("en", "transfer finished");
        TransferAssessmentEndBackupUserInterrupted.AddDescription("en", "the transfer was interrupted at user request");
        TransferAssessmentEndBackupScheduleTimeOut.AddDescription("en", "the transfer was stopped because of time out");
        // As in the legacy block, Failure repeats "transfer ended" and leaves the cause to its
        // children.
        TransferAssessmentEndBackupFailure.AddDescription("en", "transfer ended");
        TransferAssessmentEndBackupFailureLocked.AddDescription("en", "account was locked");
        TransferAssessmentEndBackupFailureLockedMaintenance.AddDescription("en", "account was locked for maintenance");
        TransferAssessmentEndBackupFailureLockedIntegration.AddDescription("en", "account was locked for integration");
        TransferAssessmentEndBackupFailureScript.AddDescription("en", "user script error");
        // Backup script failures keep three phases: start, end and file error.
        TransferAssessmentEndBackupFailureScriptStart.AddDescription("en", "backup start user script error");
        TransferAssessmentEndBackupFailureScriptEnd.AddDescription("en", "backup end user script error");
        TransferAssessmentEndBackupFailureScriptFileError.AddDescription("en", "backup file error user script error");
        TransferAssessmentEndBackupFailureConnection.AddDescription("en", "connection error");
        TransferAssessmentEndBackupFailureConnectionServer.AddDescription("en", "server connection error");
        TransferAssessmentEndBackupFailureConnectionLocal.AddDescription("en", "connection error to local replication target");
        TransferAssessmentEndBackupFailureDisabled.AddDescription("en", "account is disabled");
        TransferAssessmentEndBackupFailureOtherBackup.AddDescription("en", "another transfer is in progress");
        // NoSelection, NoEnd and OtherLock again sit beside Failure rather than under it, matching
        // the legacy layout.
        TransferAssessmentEndBackupNoSelection.AddDescription("en", "no files were selected for operation");
        TransferAssessmentEndBackupNoEnd.AddDescription("en", "no end signal was sent");
        TransferAssessmentEndBackupOtherLock.AddDescription("en", "another operation requested access to account");
        // Restore end follows the Backup end layout. Its script children cover only start and end,
        // with no file-error entry.
        TransferAssessmentEndRestore.AddDescription("en", "transfer ended");
        TransferAssessmentEndRestoreFinished.AddDescription("en", "transfer finished");
        TransferAssessmentEndRestoreUserInterrupted.AddDescription("en", "the transfer was interrupted at user request");
        TransferAssessmentEndRestoreScheduleTimeOut.AddDescription("en", "the transfer was stopped because of time out");
        TransferAssessmentEndRestoreFailure.AddDescription("en", "transfer ended");
        TransferAssessmentEndRestoreFailureLocked.AddDescription("en", "account was locked");
        TransferAssessmentEndRestoreFailureLockedMaintenance.AddDescription("en", "account was locked for maintenance");
        TransferAssessmentEndRestoreFailureLockedIntegration.AddDescription("en", "account was locked for integration");
        TransferAssessmentEndRestoreFailureScript.AddDescription("en", "user script error");
        // Restore script texts say "restore start" and "restore end" where the backup ones say
        // "backup".
        TransferAssessmentEndRestoreFailureScriptStart.AddDescription("en", "restore start user script error");
        TransferAssessmentEndRestoreFailureScriptEnd.AddDescription("en", "restore end user script error");
        TransferAssessmentEndRestoreFailureConnection.AddDescription("en", "connection error");
        TransferAssessmentEndRestoreFailureConnectionServer.AddDescription("en", "server connection error");
        TransferAssessmentEndRestoreFailureConnectionLocal.AddDescription("en", "connection error to local replication target");
        TransferAssessmentEndRestoreFailureDisabled.AddDescription("en", "account is disabled");
        TransferAssessmentEndRestoreFailureOtherBackup.AddDescription("en", "another transfer is in progress");
        TransferAssessmentEndRestoreNoSelection.AddDescription("en", "no files were selected for operation");
        TransferAssessmentEndRestoreNoEnd.AddDescription("en", "no end signal was sent");
        TransferAssessmentEndRestoreOtherLock.AddDescription("en", "another operation requested access to account");
        // Synchronization end has no Script, NoSelection or NoEnd entries. It keeps Finished,
        // UserInterrupted, ScheduleTimeOut, the Failure causes Locked, Connection, Disabled and
        // OtherBackup, and OtherLock.
        TransferAssessmentEndSynchronization.AddDescription("en", "transfer ended");
        TransferAssessmentEndSynchronizationFinished.AddDescription("en", "transfer finished");
        TransferAssessmentEndSynchronizationUserInterrupted.AddDescription("en", "the transfer was interrupted at user request");
        TransferAssessmentEndSynchronizationScheduleTimeOut.AddDescription("en", "the transfer was stopped because of time out");
        TransferAssessmentEndSynchronizationFailure.AddDescription("en", "transfer ended");
        TransferAssessmentEndSynchronizationFailureLocked.AddDescription("en", "account was locked");
        TransferAssessmentEndSynchronizationFailureLockedMaintenance.AddDescription("en", "account was locked for maintenance");
        TransferAssessmentEndSynchronizationFailureLockedIntegration.AddDescription("en", "account was locked for integration");
        // Connection failures for synchronization have the same server and local target children
        // as backup and restore.
        TransferAssessmentEndSynchronizationFailureConnection.AddDescription("en", "connection error");
        TransferAssessmentEndSynchronizationFailureConnectionServer.AddDescription("en", "server connection error");
        TransferAssessmentEndSynchronizationFailureConnectionLocal.AddDescription("en", "connection error to local replication target");
        TransferAssessmentEndSynchronizationFailureDisabled.AddDescription("en", "account is disabled");
        TransferAssessmentEndSynchronizationFailureOtherBackup.AddDescription("en", "another transfer is in progress");
        TransferAssessmentEndSynchronizationOtherLock.AddDescription("en", "another operation requested access to account");
        TransferAssessmentEndCheck.AddDescription("en", "");
        TransferAssessmentEndQuota.AddDescription("en", "");
        TransferAssessmentEndPurge.AddDescription("en", "");
        // BackupScheduleTimeout is a separate member from the ScheduleTimeOut end events; note the
        // different casing. Its text says analysis continues after the schedule ends.
        TransferAssessmentBackupScheduleTimeout.AddDescription("en", "end of schedule, continuing analysis");
        // Reports a parallel context that did not end properly.
        TransferAssessmentEventParallelContextEnd.AddDescription("en", "parallel context did not end properly");
        TransferAssessmentConfigurationErrorParse.AddDescription("en", "configuration\u00A0/ strategy error: {target-type} failed to parse “{literal}”");
        // Entry-level events begin here. UpToDate is the single not-processed reason with no
        // sub-events.
        TransferEntryNotProcessedUpToDate.AddDescription("en", "up-to-date");
        // Timeout transfer block: six change kinds follow, each with a base event and Closed,
        // Component and Open children. The kinds are VirtualDirectory (new folder), New, Changed,
        // ReCreated (added again), Corrupted and Associated. Closed repeats the base text,
        // Component adds ", component", and Open adds ", hot".
        TransferEntryNotProcessedTimeoutTransferred.AddDescription("en", "not transferred: schedule timeout");
        TransferEntryNotProcessedTimeoutTransferredVirtualDirectory.AddDescription("en", "not transferred: schedule timeout (new folder)");
        TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryClosed.AddDescription("en", "not transferred: schedule timeout (new folder)");
        TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryComponent.AddDescription("en", "not transferred: schedule timeout (new folder, component)");
        // Four-argument form: after the text come the relative path "backup/faq/hotbackup" and the
        // title "Warnings about hot backup". Every Open event in the not-processed blocks passes
        // this same pair.
        TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryOpen.AddDescription("en", "not transferred: schedule timeout (new folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        // New entries read "new file/folder", whereas the VirtualDirectory entries above read "new
        // folder".
        TransferEntryNotProcessedTimeoutTransferredNew.AddDescription("en", "not transferred: schedule timeout (new file/folder)");
        TransferEntryNotProcessedTimeoutTransferredNewClosed.AddDescription("en", "not transferred: schedule timeout (new file/folder)");
        TransferEntryNotProcessedTimeoutTransferredNewComponent.AddDescription("en", "not transferred: schedule timeout (new file/folder, component)");
        TransferEntryNotProcessedTimeoutTransferredNewOpen.AddDescription("en", "not transferred: schedule timeout (new file/folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedTimeoutTransferredChanged.AddDescription("en", "not transferred: schedule timeout (modified file/folder)");
        TransferEntryNotProcessedTimeoutTransferredChangedClosed.AddDescription("en", "not transferred: schedule timeout (modified file/folder)");
        TransferEntryNotProcessedTimeoutTransferredChangedComponent.AddDescription("en", "not transferred: schedule timeout (modified file/folder, component)");
        TransferEntryNotProcessedTimeoutTransferredChangedOpen.AddDescription("en", "not transferred: schedule timeout (modified file/folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedTimeoutTransferredReCreated.AddDescription("en", "not transferred: schedule timeout (file/folder added again)");
        TransferEntryNotProcessedTimeoutTransferredReCreatedClosed.AddDescription("en", "not transferred: schedule timeout (file/folder added again)");
        TransferEntryNotProcessedTimeoutTransferredReCreatedComponent.AddDescription("en", "not transferred: schedule timeout (file/folder added again, component)");
        TransferEntryNotProcessedTimeoutTransferredReCreatedOpen.AddDescription("en", "not transferred: schedule timeout (file/folder added again, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        // Corrupted entries describe a file or folder whose previous version was corrupted, rather
        // than the current one.
        TransferEntryNotProcessedTimeoutTransferredCorrupted.AddDescription("en", "not transferred: schedule timeout (file/folder previous version was corrupted)");
        TransferEntryNotProcessedTimeoutTransferredCorruptedClosed.AddDescription("en", "not transferred: schedule timeout (file/folder previous version was corrupted)");
        TransferEntryNotProcessedTimeoutTransferredCorruptedComponent.AddDescription("en", "not transferred: schedule timeout (file/folder previous version was corrupted, component)");
        TransferEntryNotProcessedTimeoutTransferredCorruptedOpen.AddDescription("en", "not transferred: schedule timeout (file/folder previous version was corrupted, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedTimeoutTransferredAssociated.AddDescription("en", "not transferred: schedule timeout (associated)");
        TransferEntryNotProcessedTimeoutTransferredAssociatedClosed.AddDescription("en", "not transferred: schedule timeout (associated)");
        TransferEntryNotProcessedTimeoutTransferredAssociatedComponent.AddDescription("en", "not transferred: schedule timeout (associated, component)");
        TransferEntryNotProcessedTimeoutTransferredAssociatedOpen.AddDescription("en", "not transferred: schedule timeout (associated, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        // Archived branch of the timeout block: a base entry plus Deleted, OutOfSelection and
        // FilteredOut. OutOfSelection is worded "unselected file/folder".
        TransferEntryNotProcessedTimeoutArchived.AddDescription("en", "not archived: schedule timeout");
        TransferEntryNotProcessedTimeoutArchivedDeleted.AddDescription("en", "not archived: schedule timeout (deleted file/folder)");
        TransferEntryNotProcessedTimeoutArchivedOutOfSelection.AddDescription("en", "not archived: schedule timeout (unselected file/folder)");
        TransferEntryNotProcessedTimeoutArchivedFilteredOut.AddDescription("en", "not archived: schedule timeout (filtered out file/folder)");
        // Interrupted block repeats the timeout layout exactly, with "user interrupted" as the
        // reason, so the same six change kinds and four variants each appear.
        TransferEntryNotProcessedInterruptedTransferred.AddDescription("en", "not transferred: user interrupted");
        TransferEntryNotProcessedInterruptedTransferredVirtualDirectory.AddDescription("en", "not transferred: user interrupted (new folder)");
        TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryClosed.AddDescription("en", "not transferred: user interrupted (new folder)");
        TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryComponent.AddDescription("en", "not transferred: user interrupted (new folder, component)");
        TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryOpen.AddDescription("en", "not transferred: user interrupted (new folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedInterruptedTransferredNew.AddDescription("en", "not transferred: user interrupted (new file/folder)");
        TransferEntryNotProcessedInterruptedTransferredNewClosed.AddDescription("en", "not transferred: user interrupted (new file/folder)");
        TransferEntryNotProcessedInterruptedTransferredNewComponent.AddDescription("en", "not transferred: user interrupted (new file/folder, component)");
        TransferEntryNotProcessedInterruptedTransferredNewOpen.AddDescription("en", "not transferred: user interrupted (new file/folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedInterruptedTransferredChanged.AddDescription("en", "not transferred: user interrupted (modified file/folder)");
        TransferEntryNotProcessedInterruptedTransferredChangedClosed.AddDescription("en", "not transferred: user interrupted (modified file/folder)");
        TransferEntryNotProcessedInterruptedTransferredChangedComponent.AddDescription("en", "not transferred: user interrupted (modified file/folder, component)");
        TransferEntryNotProcessedInterruptedTransferredChangedOpen.AddDescription("en", "not transferred: user interrupted (modified file/folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedInterruptedTransferredReCreated.AddDescription("en", "not transferred: user interrupted (file/folder added again)");
        TransferEntryNotProcessedInterruptedTransferredReCreatedClosed.AddDescription("en", "not transferred: user interrupted (file/folder added again)");
        TransferEntryNotProcessedInterruptedTransferredReCreatedComponent.AddDescription("en", "not transferred: user interrupted (file/folder added again, component)");
        TransferEntryNotProcessedInterruptedTransferredReCreatedOpen.AddDescription("en", "not transferred: user interrupted (file/folder added again, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedInterruptedTransferredCorrupted.AddDescription("en", "not transferred: user interrupted (file/folder previous version was corrupted)");
        TransferEntryNotProcessedInterruptedTransferredCorruptedClosed.AddDescription("en", "not transferred: user interrupted (file/folder previous version was corrupted)");
        TransferEntryNotProcessedInterruptedTransferredCorruptedComponent.AddDescription("en", "not transferred: user interrupted (file/folder previous version was corrupted, component)");
        TransferEntryNotProcessedInterruptedTransferredCorruptedOpen.AddDescription("en", "not transferred: user interrupted (file/folder previous version was corrupted, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedInterruptedTransferredAssociated.AddDescription("en", "not transferred: user interrupted (associated)");
        TransferEntryNotProcessedInterruptedTransferredAssociatedClosed.AddDescription("en", "not transferred: user interrupted (associated)");
        TransferEntryNotProcessedInterruptedTransferredAssociatedComponent.AddDescription("en", "not transferred: user interrupted (associated, component)");
        TransferEntryNotProcessedInterruptedTransferredAssociatedOpen.AddDescription("en", "not transferred: user interrupted (associated, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        // Archived branch for user interruption, with the same three children as the timeout one.
        TransferEntryNotProcessedInterruptedArchived.AddDescription("en", "not archived: user interrupted");
        TransferEntryNotProcessedInterruptedArchivedDeleted.AddDescription("en", "not archived: user interrupted (deleted file/folder)");
        TransferEntryNotProcessedInterruptedArchivedOutOfSelection.AddDescription("en", "not archived: user interrupted (unselected file/folder)");
        TransferEntryNotProcessedInterruptedArchivedFilteredOut.AddDescription("en", "not archived: user interrupted (filtered out file/folder)");
        // Error block: the third copy of the layout, with "error" as the reason.
        TransferEntryNotProcessedErrorTransferred.AddDescription("en", "not transferred: ‍error‍");
        TransferEntryNotProcessedErrorTransferredVirtualDirectory.AddDescription("en", "not transferred: ‍error‍ (new folder)");
        TransferEntryNotProcessedErrorTransferredVirtualDirectoryClosed.AddDescription("en", "not transferred: ‍error‍ (new folder)");
        TransferEntryNotProcessedErrorTransferredVirtualDirectoryComponent.AddDescription("en", "not transferred: ‍error‍ (new folder, component)");
        TransferEntryNotProcessedErrorTransferredVirtualDirectoryOpen.AddDescription("en", "not transferred: ‍error‍ (new folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedErrorTransferredNew.AddDescription("en", "not transferred: ‍error‍ (new file/folder)");
        TransferEntryNotProcessedErrorTransferredNewClosed.AddDescription("en", "not transferred: ‍error‍ (new file/folder)");
        TransferEntryNotProcessedErrorTransferredNewComponent.AddDescription("en", "not transferred: ‍error‍ (new file/folder, component)");
        TransferEntryNotProcessedErrorTransferredNewOpen.AddDescription("en", "not transferred: ‍error‍ (new file/folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedErrorTransferredChanged.AddDescription("en", "not transferred: ‍error‍ (modified file/folder)");
        TransferEntryNotProcessedErrorTransferredChangedClosed.AddDescription("en", "not transferred: ‍error‍ (modified file/folder)");
        TransferEntryNotProcessedErrorTransferredChangedComponent.AddDescription("en", "not transferred: ‍error‍ (modified file/folder, component)");
        TransferEntryNotProcessedErrorTransferredChangedOpen.AddDescription("en", "not transferred: ‍error‍ (modified file/folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedErrorTransferredReCreated.AddDescription("en", "not transferred: ‍error‍ (file/folder added again)");
        TransferEntryNotProcessedErrorTransferredReCreatedClosed.AddDescription("en", "not transferred: ‍error‍ (file/folder added again)");
        TransferEntryNotProcessedErrorTransferredReCreatedComponent.AddDescription("en", "not transferred: ‍error‍ (file/folder added again, component)");
        TransferEntryNotProcessedErrorTransferredReCreatedOpen.AddDescription("en", "not transferred: ‍error‍ (file/folder added again, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedErrorTransferredCorrupted.AddDescription("en", "not transferred: ‍error‍ (file/folder previous version was corrupted)");
        TransferEntryNotProcessedErrorTransferredCorruptedClosed.AddDescription("en", "not transferred: ‍error‍ (file/folder previous version was corrupted)");
        TransferEntryNotProcessedErrorTransferredCorruptedComponent.AddDescription("en", "not transferred: ‍error‍ (file/folder previous version was corrupted, component)");
        TransferEntryNotProcessedErrorTransferredCorruptedOpen.AddDescription("en", "not transferred: ‍error‍ (file/folder previous version was corrupted, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryNotProcessedErrorTransferredAssociated.AddDescription("en", "not transferred: ‍error‍ (associated)");
        TransferEntryNotProcessedErrorTransferredAssociatedClosed.AddDescription("en", "not transferred: ‍error‍ (associated)");
        TransferEntryNotProcessedErrorTransferredAssociatedComponent.AddDescription("en", "not transferred: ‍error‍ (associated, component)");
        TransferEntryNotProcessedErrorTransferredAssociatedOpen.AddDescription("en", "not transferred: ‍error‍ (associated, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        // NoHotbackup sits among the error events but has no Closed, Component or Open children.
        // Its text says the entry cannot be transferred while open.
        TransferEntryNotProcessedErrorNoHotbackup.AddDescription("en", "can’t be transferred when open");
        // Archived branch for errors, again Deleted, OutOfSelection and FilteredOut.
        TransferEntryNotProcessedErrorArchived.AddDescription("en", "not archived: ‍error‍");
        TransferEntryNotProcessedErrorArchivedDeleted.AddDescription("en", "not archived: ‍error‍ (deleted file/folder)");
        TransferEntryNotProcessedErrorArchivedOutOfSelection.AddDescription("en", "not archived: ‍error‍ (unselected file/folder)");
        TransferEntryNotProcessedErrorArchivedFilteredOut.AddDescription("en", "not archived: ‍error‍ (filtered out file/folder)");
        // Parse errors concern reading a directory. The children separate insufficient rights from
        // a generic error.
        TransferEntryNotProcessedErrorParse.AddDescription("en", "unable to read directory");
        TransferEntryNotProcessedErrorParseRights.AddDescription("en", "insufficient rights");
        TransferEntryNotProcessedErrorParseGeneric.AddDescription("en", "‍error‍");
        // Remaining not-processed reasons: too big, no version at the requested date, not found,
        // directory not empty, and local-replication-only.
        TransferEntryNotProcessedTooBig.AddDescription("en", "too big to be processed");
        TransferEntryNotProcessedNoVersion.AddDescription("en", "no version at requested date");
        // NotFound has two children: the entry vanished between analysis and process, or it was
        // selected but never found.
        TransferEntryNotProcessedNotFound.AddDescription("en", "not found");
        TransferEntryNotProcessedNotFoundVanished.AddDescription("en", "entry has disappeared between analysis and process");
        TransferEntryNotProcessedNotFoundSelected.AddDescription("en", "entry was selected but not found");
        TransferEntryNotProcessedNotEmpty.AddDescription("en", "directory not empty");
        TransferEntryNotProcessedLocalOnly.AddDescription("en", "can only be transferred on local replication");
        // Processed transfer block: it adds one more level under every Closed, Component and Open
        // event. An All child repeats its parent text; a Partial child appends "only main data
        // fork" after the parenthesis.
        TransferEntryProcessedTransferred.AddDescription("en", "transferred");
        TransferEntryProcessedTransferredVirtualDirectory.AddDescription("en", "transferred (new folder)");
        TransferEntryProcessedTransferredVirtualDirectoryClosed.AddDescription("en", "transferred (new folder)");
        TransferEntryProcessedTransferredVirtualDirectoryClosedAll.AddDescription("en", "transferred (new folder)");
        // For example, VirtualDirectoryClosed reads "transferred (new folder)", and its Partial
        // child reads "transferred (new folder) only main data fork".
        TransferEntryProcessedTransferredVirtualDirectoryClosedPartial.AddDescription("en", "transferred (new folder) only main data fork");
        TransferEntryProcessedTransferredVirtualDirectoryComponent.AddDescription("en", "transferred (new folder, component)");
        TransferEntryProcessedTransferredVirtualDirectoryComponentAll.AddDescription("en", "transferred (new folder, component)");
        TransferEntryProcessedTransferredVirtualDirectoryComponentPartial.AddDescription("en", "transferred (new folder, component) only main data fork");
        // Here only the Open event passes the hot backup path and title. Its OpenAll and
        // OpenPartial children are registered with the text alone.
        TransferEntryProcessedTransferredVirtualDirectoryOpen.AddDescription("en", "transferred (new folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryProcessedTransferredVirtualDirectoryOpenAll.AddDescription("en", "transferred (new folder, hot)");
        TransferEntryProcessedTransferredVirtualDirectoryOpenPartial.AddDescription("en", "transferred (new folder, hot) only main data fork");
        // The same Closed, Component and Open pattern, each with All and Partial, repeats for New,
        // Changed, ReCreated, Corrupted and Associated.
        TransferEntryProcessedTransferredNew.AddDescription("en", "transferred (new file/folder)");
        TransferEntryProcessedTransferredNewClosed.AddDescription("en", "transferred (new file/folder)");
        TransferEntryProcessedTransferredNewClosedAll.AddDescription("en", "transferred (new file/folder)");
        TransferEntryProcessedTransferredNewClosedPartial.AddDescription("en", "transferred (new file/folder) only main data fork");
        TransferEntryProcessedTransferredNewComponent.AddDescription("en", "transferred (new file/folder, component)");
        TransferEntryProcessedTransferredNewComponentAll.AddDescription("en", "transferred (new file/folder, component)");
        TransferEntryProcessedTransferredNewComponentPartial.AddDescription("en", "transferred (new file/folder, component) only main data fork");
        TransferEntryProcessedTransferredNewOpen.AddDescription("en", "transferred (new file/folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryProcessedTransferredNewOpenAll.AddDescription("en", "transferred (new file/folder, hot)");
        TransferEntryProcessedTransferredNewOpenPartial.AddDescription("en", "transferred (new file/folder, hot) only main data fork");
        TransferEntryProcessedTransferredChanged.AddDescription("en", "transferred (modified file/folder)");
        TransferEntryProcessedTransferredChangedClosed.AddDescription("en", "transferred (modified file/folder)");
        TransferEntryProcessedTransferredChangedClosedAll.AddDescription("en", "transferred (modified file/folder)");
        TransferEntryProcessedTransferredChangedClosedPartial.AddDescription("en", "transferred (modified file/folder) only main data fork");
        TransferEntryProcessedTransferredChangedComponent.AddDescription("en", "transferred (modified file/folder, component)");
        TransferEntryProcessedTransferredChangedComponentAll.AddDescription("en", "transferred (modified file/folder, component)");
        TransferEntryProcessedTransferredChangedComponentPartial.AddDescription("en", "transferred (modified file/folder, component) only main data fork");
        TransferEntryProcessedTransferredChangedOpen.AddDescription("en", "transferred (modified file/folder, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryProcessedTransferredChangedOpenAll.AddDescription("en", "transferred (modified file/folder, hot)");
        TransferEntryProcessedTransferredChangedOpenPartial.AddDescription("en", "transferred (modified file/folder, hot) only main data fork");
        TransferEntryProcessedTransferredReCreated.AddDescription("en", "transferred (file/folder added again)");
        TransferEntryProcessedTransferredReCreatedClosed.AddDescription("en", "transferred (file/folder added again)");
        TransferEntryProcessedTransferredReCreatedClosedAll.AddDescription("en", "transferred (file/folder added again)");
        TransferEntryProcessedTransferredReCreatedClosedPartial.AddDescription("en", "transferred (file/folder added again) only main data fork");
        TransferEntryProcessedTransferredReCreatedComponent.AddDescription("en", "transferred (file/folder added again, component)");
        TransferEntryProcessedTransferredReCreatedComponentAll.AddDescription("en", "transferred (file/folder added again, component)");
        TransferEntryProcessedTransferredReCreatedComponentPartial.AddDescription("en", "transferred (file/folder added again, component) only main data fork");
        TransferEntryProcessedTransferredReCreatedOpen.AddDescription("en", "transferred (file/folder added again, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryProcessedTransferredReCreatedOpenAll.AddDescription("en", "transferred (file/folder added again, hot)");
        TransferEntryProcessedTransferredReCreatedOpenPartial.AddDescription("en", "transferred (file/folder added again, hot) only main data fork");
        TransferEntryProcessedTransferredCorrupted.AddDescription("en", "transferred (file/folder previous version was corrupted)");
        TransferEntryProcessedTransferredCorruptedClosed.AddDescription("en", "transferred (file/folder previous version was corrupted)");
        TransferEntryProcessedTransferredCorruptedClosedAll.AddDescription("en", "transferred (file/folder previous version was corrupted)");
        TransferEntryProcessedTransferredCorruptedClosedPartial.AddDescription("en", "transferred (file/folder previous version was corrupted) only main data fork");
        TransferEntryProcessedTransferredCorruptedComponent.AddDescription("en", "transferred (file/folder previous version was corrupted, component)");
        TransferEntryProcessedTransferredCorruptedComponentAll.AddDescription("en", "transferred (file/folder previous version was corrupted, component)");
        TransferEntryProcessedTransferredCorruptedComponentPartial.AddDescription("en", "transferred (file/folder previous version was corrupted, component) only main data fork");
        TransferEntryProcessedTransferredCorruptedOpen.AddDescription("en", "transferred (file/folder previous version was corrupted, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryProcessedTransferredCorruptedOpenAll.AddDescription("en", "transferred (file/folder previous version was corrupted, hot)");
        TransferEntryProcessedTransferredCorruptedOpenPartial.AddDescription("en", "transferred (file/folder previous version was corrupted, hot) only main data fork");
        TransferEntryProcessedTransferredAssociated.AddDescription("en", "transferred (associated)");
        TransferEntryProcessedTransferredAssociatedClosed.AddDescription("en", "transferred (associated)");
        TransferEntryProcessedTransferredAssociatedClosedAll.AddDescription("en", "transferred (associated)");
        TransferEntryProcessedTransferredAssociatedClosedPartial.AddDescription("en", "transferred (associated) only main data fork");
        TransferEntryProcessedTransferredAssociatedComponent.AddDescription("en", "transferred (associated, component)");
        TransferEntryProcessedTransferredAssociatedComponentAll.AddDescription("en", "transferred (associated, component)");
        TransferEntryProcessedTransferredAssociatedComponentPartial.AddDescription("en", "transferred (associated, component) only main data fork");
        TransferEntryProcessedTransferredAssociatedOpen.AddDescription("en", "transferred (associated, hot)", "backup/faq/hotbackup", "Warnings about hot backup");
        TransferEntryProcessedTransferredAssociatedOpenAll.AddDescription("en", "transferred (associated, hot)");
        TransferEntryProcessedTransferredAssociatedOpenPartial.AddDescription("en", "transferred (associated, hot) only main data fork");
        // Processed archive events mirror the not-processed archived children: deleted, unselected
        // and filtered out.
        TransferEntryProcessedArchived.AddDescription("en", "archived");
        TransferEntryProcessedArchivedDeleted.AddDescription("en", "archived (deleted file/folder)");
        TransferEntryProcessedArchivedOutOfSelection.AddDescription("en", "archived (unselected file/folder)");
        TransferEntryProcessedArchivedFilteredOut.AddDescription("en", "archived (filtered out file/folder)");
        // Post-processing failure: the archive attribute could not be cleared after the entry was
        // handled.
        TransferEntryPostProcessNoArchive.AddDescription("en", "unable to clear archive attribute");
        // Retention error: reported when assigning a retention strategy fails for the entry.
        TransferEntryRetentionError.AddDescription("en", "error while assigning retention strategy");
        // Quota events: allowed space, then used space with children naming its source. Full is
        // measured by the server, Backup is space added by a backup, and Purge is an update made
        // by a purge.
        QuotaAllowed.AddDescription("en", "allowed storage space");
        QuotaMeasured.AddDescription("en", "used storage space");
        QuotaMeasuredFull.AddDescription("en", "used storage space measured by server");
        QuotaMeasuredBackup.AddDescription("en", "used storage space added by backup");
        QuotaMeasuredPurge.AddDescription("en", "used storage space updated by purge");
        // Agent configuration changes: the Local child repeats the parent text, and the Server
        // child appends "(on server)".
        AdministrationConfigurationAgent.AddDescription("en", "agent configuration changed");
        AdministrationConfigurationAgentLocal.AddDescription("en", "agent configuration changed");
        AdministrationConfigurationAgentServer.AddDescription("en", "agent configuration changed (on server)");
        // Registers the text for a strategy update.
        AdministrationStrategyDefinition.AddDescription("en", "updated strategy");
        // Carries two placeholders of different forms: the named {previous-version} and a bare {}.
        SetupUpdate.AddDescription("en", "agent update from version {previous-version} to {}");
        // Server supervision events: ping is described as server response time, and the other as
        // server availability.
        ServerSupervisionPrilanixPing.AddDescription("en", "server response time");
        ServerSupervisionPrilanixAvailability.AddDescription("en", "server availability");
        // Uses a bare {} placeholder after "starting server".
        ServerServiceStart.AddDescription("en", "starting server {}");
    }
}
