/*
 * Registers English display text for each transfer, quota, administration, setup, crash and server
 * event of CoreEvent9 by calling AddDescription on the static member named in each call, with the
 * language tag "en". RegisterEventDescriptions takes no input and returns nothing, so everything
 * it does lies in that run of calls, made in source order. Most texts are short phrases. Some hold
 * braced tokens. The hot-backup entries pass a further relative path and title, and Crash gets a
 * second, detailed text. Event names form regular families: start, legacy end, end per operation,
 * and per-entry processed and not processed. Many texts repeat word for word across those
 * families.
 */
using GalrozaOne.Log;

namespace GalrozaOne.Core.Log
{
    public static partial class CoreEvent9
    {
        private static void RegisterEventDescriptions()
        {
            // The start family goes from general to specific: TransferAssessmentStart gives the
            // bare word "transfer", and each longer name adds a qualifier. Backup narrows to
            // manual, scheduled or continuous; Restore narrows to agent or console. The text
            // tracks the name suffix, so a new subtype belongs directly under its parent with a
            // phrase that extends the parent's wording.
            TransferAssessmentStart.AddDescription("en", @"transfer");
            TransferAssessmentStartBackup.AddDescription("en", @"backup");
            TransferAssessmentStartBackupManual.AddDescription("en", @"manual backup");
            TransferAssessmentStartBackupScheduled.AddDescription("en", @"scheduled backup");
            TransferAssessmentStartBackupContinuous.AddDescription("en", @"continuous backup");
            // Restore subtypes put their qualifier in parentheses, "restore (agent)" and "restore
            // (console)", while the backup subtypes above put it in front as an adjective. Keep
            // that split if more restore or backup variants are added, so the lists read
            // consistently.
            TransferAssessmentStartRestore.AddDescription("en", @"restore");
            TransferAssessmentStartRestoreAgent.AddDescription("en", @"restore (agent)");
            TransferAssessmentStartRestoreConsole.AddDescription("en", @"restore (console)");
            // This is the only start text written in title case. All its neighbours are lower
            // case, so it reads as a proper name within the list.
            TransferAssessmentStartSmartRestoreCheck.AddDescription("en", @"Smart Restore Check");
            // The Synchronization names register texts that say "server to server replication",
            // not "synchronization". Searching logs by the displayed words will not find the
            // member names. The three child variants add one-way unlocked, one-way and two-way in
            // front of the shared phrase.
            TransferAssessmentStartSynchronization.AddDescription("en", @"server to server replication");
            TransferAssessmentStartSynchronizationOneWayUnlocked.AddDescription("en", @"one-way unlocked server to server replication");
            TransferAssessmentStartSynchronizationOneWay.AddDescription("en", @"one-way server to server replication");
            TransferAssessmentStartSynchronizationTwoWay.AddDescription("en", @"two-way server to server replication");
            // The check variants differ only by a parenthesised qualifier: plain, with versions,
            // or nodes.
            TransferAssessmentStartCheck.AddDescription("en", @"account check");
            TransferAssessmentStartCheckVersions.AddDescription("en", @"account check (with versions)");
            TransferAssessmentStartCheckNodes.AddDescription("en", @"account check (nodes)");
            // Quota and Purge are start events too, for a full used-space measure and for removing
            // versions past their retention delay. Their matching end events further down register
            // empty text.
            TransferAssessmentStartQuota.AddDescription("en", @"full measure of account used space");
            TransferAssessmentStartPurge.AddDescription("en", @"removal of out-of-retention delay versions");
            // The LegacyEnd family repeats, nearly phrase for phrase, the per-operation End
            // families below, but under one flat tree that mixes backup and restore script errors.
            // LegacyEnd and LegacyEndFailure both read "transfer ended". The two cannot be told
            // apart by text alone, only by the event member.
            TransferAssessmentLegacyEnd.AddDescription("en", @"transfer ended");
            TransferAssessmentLegacyEndFinished.AddDescription("en", @"transfer finished");
            TransferAssessmentLegacyEndUserInterrupted.AddDescription("en", @"the transfer was interrupted at user request");
            TransferAssessmentLegacyEndScheduleTimeOut.AddDescription("en", @"the transfer was stopped because of time out");
            TransferAssessmentLegacyEndFailure.AddDescription("en", @"transfer ended");
            TransferAssessmentLegacyEndFailureLocked.AddDescription("en", @"account was locked");
            TransferAssessmentLegacyEndFailureLockedMaintenance.AddDescription("en", @"account was locked for maintenance");
            TransferAssessmentLegacyEndFailureLockedIntegration.AddDescription("en", @"account was locked for integration");
            // Script failures nest three deep here. Script gives the generic "user script error";
            // ScriptBackup and ScriptRestore add the operation; Start, End and FileError add the
            // phase. For example, ScriptBackupFileError reads "backup file error user script
            // error", the operation word followed by the phase and then the shared suffix.
            TransferAssessmentLegacyEndFailureScript.AddDescription("en", @"user script error");
            TransferAssessmentLegacyEndFailureScriptBackup.AddDescription("en", @"backup user script error");
            TransferAssessmentLegacyEndFailureScriptBackupStart.AddDescription("en", @"backup start user script error");
            TransferAssessmentLegacyEndFailureScriptBackupEnd.AddDescription("en", @"backup end user script error");
            TransferAssessmentLegacyEndFailureScriptBackupFileError.AddDescription("en", @"backup file error user script error");
            TransferAssessmentLegacyEndFailureScriptRestore.AddDescription("en", @"restore user script error");
            TransferAssessmentLegacyEndFailureScriptRestoreStart.AddDescription("en", @"restore start user script error");
            TransferAssessmentLegacyEndFailureScriptRestoreEnd.AddDescription("en", @"restore end user script error");
            // The connection failures split into server and local replication target. The same
            // three texts reappear under each End family, so a wording change here should probably
            // be made in those copies as well.
            TransferAssessmentLegacyEndFailureConnection.AddDescription("en", @"connection error");
            TransferAssessmentLegacyEndFailureConnectionServer.AddDescription("en", @"server connection error");
            TransferAssessmentLegacyEndFailureConnectionLocal.AddDescription("en", @"connection error to local replication target");
            TransferAssessmentLegacyEndFailureDisabled.AddDescription("en", @"account is disabled");
            // The member is named OtherBackup, but its text speaks of another transfer. The same
            // pairing repeats in every End family below.
            TransferAssessmentLegacyEndFailureOtherBackup.AddDescription("en", @"another transfer is in progress");
            TransferAssessmentLegacyEndNoSelection.AddDescription("en", @"no files were selected for operation");
            TransferAssessmentLegacyEndNoEnd.AddDescription("en", @"no end signal was sent");
            TransferAssessmentLegacyEndOtherLock.AddDescription("en", @"another operation requested access to account");
            // All four metrics events, the general one and its Backup, Synchronization and Purge
            // children, register the identical text "sending statistics". Only the event member
            // distinguishes them.
            TransferAssessmentMetrics.AddDescription("en", @"sending statistics");
            TransferAssessmentMetricsBackup.AddDescription("en", @"sending statistics");
            TransferAssessmentMetricsSynchronization.AddDescription("en", @"sending statistics");
            TransferAssessmentMetricsPurge.AddDescription("en", @"sending statistics");
            // SelectionSetsInvolved and SelectionSetsProcessed are told apart by plural versus
            // singular wording: "selection sets" against "current selection set".
            TransferAssessmentSelectionSetsInvolved.AddDescription("en", @"selection sets");
            TransferAssessmentSelectionSetsProcessed.AddDescription("en", @"current selection set");
            TransferAssessmentEncryptionKey.AddDescription("en", @"writing log encryption key");
            // The target events name where a transfer goes: online or server, local volume or
            // path, disk first, and restore from disk. They are followed by the missing or denied
            // target conditions.
            TransferAssessmentTargetOnline.AddDescription("en", @"online");
            TransferAssessmentTargetOnlineServer.AddDescription("en", @"server");
            TransferAssessmentTargetLocalVolume.AddDescription("en", @"local volume");
            TransferAssessmentTargetLocalPath.AddDescription("en", @"local path");
            TransferAssessmentTargetNoLocal.AddDescription("en", @"no local target specified");
            TransferAssessmentTargetDiskFirstBackup.AddDescription("en", @"disk first backup");
            TransferAssessmentTargetDiskRestore.AddDescription("en", @"restore from disk");
            TransferAssessmentTargetVolumeNotFound.AddDescription("en", @"local replication target volume was not found");
            TransferAssessmentTargetAccessDenied.AddDescription("en", @"access to backup target denied");
            // The typographic quotes around {} are literal characters inside the verbatim string,
            // so they appear exactly as written around whatever the braces stand for. Only this
            // target text in its group carries a braced token.
            TransferAssessmentTargetNotFound.AddDescription("en", @"backup target “{}” was not found");
            // The cache reset parent reads "(re)creating local cache". Its four children say why:
            // new, after clear, after identifier change, or after corruption. Active is the
            // separate event for reusing an existing cache.
            TransferAssessmentDirectoryCacheReset.AddDescription("en", @"(re)creating local cache");
            TransferAssessmentDirectoryCacheResetNew.AddDescription("en", @"creating local cache");
            TransferAssessmentDirectoryCacheResetCleared.AddDescription("en", @"recreating local cache after clear");
            TransferAssessmentDirectoryCacheResetChanged.AddDescription("en", @"recreating local cache after identifier change");
            TransferAssessmentDirectoryCacheResetCorrupted.AddDescription("en", @"recreating local cache after corruption");
            TransferAssessmentDirectoryCacheActive.AddDescription("en", @"using local cache");
            TransferAssessmentSnapshotContentRaw.AddDescription("en", @"snapshot information");
            // The End family is split per operation: Backup, Restore, Synchronization, and Check,
            // Quota and Purge. Each operation branch repeats the finished, interrupted, timeout,
            // failure and lock texts. The branches are not identical, so adding an outcome to one
            // does not add it to the others.
            TransferAssessmentEnd.AddDescription("en", @"transfer ended");
            TransferAssessmentEndBackup.AddDescription("en", @"transfer ended");
            TransferAssessmentEndBackupFinished.AddDescription("en", @"transfer finished");
            TransferAssessmentEndBackupUserInterrupted.AddDescription("en", @"the transfer was interrupted at user request");
            TransferAssessmentEndBackupScheduleTimeOut.AddDescription("en", @"the transfer was stopped because of time out");
            TransferAssessmentEndBackupFailure.AddDescription("en", @"transfer ended");
            TransferAssessmentEndBackupFailureLocked.AddDescription("en", @"account was locked");
            TransferAssessmentEndBackupFailureLockedMaintenance.AddDescription("en", @"account was locked for maintenance");
            TransferAssessmentEndBackupFailureLockedIntegration.AddDescription("en", @"account was locked for integration");
            TransferAssessmentEndBackupFailureScript.AddDescription("en", @"user script error");
            TransferAssessmentEndBackupFailureScriptStart.AddDescription("en", @"backup start user script error");
            TransferAssessmentEndBackupFailureScriptEnd.AddDescription("en", @"backup end user script error");
            TransferAssessmentEndBackupFailureScriptFileError.AddDescription("en", @"backup file error user script error");
            TransferAssessmentEndBackupFailureConnection.AddDescription("en", @"connection error");
            TransferAssessmentEndBackupFailureConnectionServer.AddDescription("en", @"server connection error");
            TransferAssessmentEndBackupFailureConnectionLocal.AddDescription("en", @"connection error to local replication target");
            TransferAssessmentEndBackupFailureDisabled.AddDescription("en", @"account is disabled");
            TransferAssessmentEndBackupFailureOtherBackup.AddDescription("en", @"another transfer is in progress");
            // Only the backup branch has AgentCrash events. Its children narrow the failure to the
            // whole backup or to one of two phases, volume snapshot and items processing, given in
            // parentheses after the shared phrase.
            TransferAssessmentEndBackupFailureAgentCrash.AddDescription("en", @"backup agent stopped working");
            TransferAssessmentEndBackupFailureAgentCrashBackup.AddDescription("en", @"backup agent stopped working during backup");
            TransferAssessmentEndBackupFailureAgentCrashBackupSnapshot.AddDescription("en", @"backup agent stopped working during backup (volume snapshot)");
            TransferAssessmentEndBackupFailureAgentCrashBackupProcess.AddDescription("en", @"backup agent stopped working during backup (items processing)");
            // This text is identical to that of TransferAssessmentSecurityError further down. Both
            // events show the same sentence.
            TransferAssessmentEndBackupFailureSecurity.AddDescription("en", @"a security error led to the backup failure");
            TransferAssessmentEndBackupNoSelection.AddDescription("en", @"no files were selected for operation");
            TransferAssessmentEndBackupNoEnd.AddDescription("en", @"no end signal was sent");
            TransferAssessmentEndBackupOtherLock.AddDescription("en", @"another operation requested access to account");
            // CycleFinished exists only in the backup branch, alongside the plain Finished event,
            // and its text adds the word "cycle".
            TransferAssessmentEndBackupCycleFinished.AddDescription("en", @"transfer cycle finished");
            // Compared with backup, the restore end branch has no file-error script, agent crash,
            // security or cycle events. Its script texts name the restore start and end phases
            // instead.
            TransferAssessmentEndRestore.AddDescription("en", @"transfer ended");
            TransferAssessmentEndRestoreFinished.AddDescription("en", @"transfer finished");
            TransferAssessmentEndRestoreUserInterrupted.AddDescription("en", @"the transfer was interrupted at user request");
            TransferAssessmentEndRestoreScheduleTimeOut.AddDescription("en", @"the transfer was stopped because of time out");
            TransferAssessmentEndRestoreFailure.AddDescription("en", @"transfer ended");
            TransferAssessmentEndRestoreFailureLocked.AddDescription("en", @"account was locked");
            TransferAssessmentEndRestoreFailureLockedMaintenance.AddDescription("en", @"account was locked for maintenance");
            TransferAssessmentEndRestoreFailureLockedIntegration.AddDescription("en", @"account was locked for integration");
            TransferAssessmentEndRestoreFailureScript.AddDescription("en", @"user script error");
            TransferAssessmentEndRestoreFailureScriptStart.AddDescription("en", @"restore start user script error");
            TransferAssessmentEndRestoreFailureScriptEnd.AddDescription("en", @"restore end user script error");
            TransferAssessmentEndRestoreFailureConnection.AddDescription("en", @"connection error");
            TransferAssessmentEndRestoreFailureConnectionServer.AddDescription("en", @"server connection error");
            TransferAssessmentEndRestoreFailureConnectionLocal.AddDescription("en", @"connection error to local replication target");
            TransferAssessmentEndRestoreFailureDisabled.AddDescription("en", @"account is disabled");
            TransferAssessmentEndRestoreFailureOtherBackup.AddDescription("en", @"another transfer is in progress");
            TransferAssessmentEndRestoreNoSelection.AddDescription("en", @"no files were selected for operation");
            TransferAssessmentEndRestoreNoEnd.AddDescription("en", @"no end signal was sent");
            TransferAssessmentEndRestoreOtherLock.AddDescription("en", @"another operation requested access to account");
            // The synchronization end branch is the smallest. It has no script failures, no
            // NoSelection and no NoEnd, but it keeps the lock, connection, disabled and
            // other-transfer failures.
            TransferAssessmentEndSynchronization.AddDescription("en", @"transfer ended");
            TransferAssessmentEndSynchronizationFinished.AddDescription("en", @"transfer finished");
            TransferAssessmentEndSynchronizationUserInterrupted.AddDescription("en", @"the transfer was interrupted at user request");
            TransferAssessmentEndSynchronizationScheduleTimeOut.AddDescription("en", @"the transfer was stopped because of time out");
            TransferAssessmentEndSynchronizationFailure.AddDescription("en", @"transfer ended");
            TransferAssessmentEndSynchronizationFailureLocked.AddDescription("en", @"account was locked");
            TransferAssessmentEndSynchronizationFailureLockedMaintenance.AddDescription("en", @"account was locked for maintenance");
            TransferAssessmentEndSynchronizationFailureLockedIntegration.AddDescription("en", @"account was locked for integration");
            TransferAssessmentEndSynchronizationFailureConnection.AddDescription("en", @"connection error");
            TransferAssessmentEndSynchronizationFailureConnectionServer.AddDescription("en", @"server connection error");
            TransferAssessmentEndSynchronizationFailureConnectionLocal.AddDescription("en", @"connection error to local replication target");
            TransferAssessmentEndSynchronizationFailureDisabled.AddDescription("en", @"account is disabled");
            TransferAssessmentEndSynchronizationFailureOtherBackup.AddDescription("en", @"another transfer is in progress");
            TransferAssessmentEndSynchronizationOtherLock.AddDescription("en", @"another operation requested access to account");
            // Check, Quota and Purge end events are each registered with an empty string rather
            // than being left out of the list.
            TransferAssessmentEndCheck.AddDescription("en", @"");
            TransferAssessmentEndQuota.AddDescription("en", @"");
            TransferAssessmentEndPurge.AddDescription("en", @"");
            // ScheduleTimeout here reads as a note that analysis goes on after the schedule ends.
            // ParallelContextEnd reports a parallel context that did not close properly.
            TransferAssessmentBackupScheduleTimeout.AddDescription("en", @"end of schedule, continuing analysis");
            TransferAssessmentEventParallelContextEnd.AddDescription("en", @"parallel context did not end properly");
            TransferAssessmentConfigurationErrorParse.AddDescription("en", "configuration\u00A0/ strategy error: {target-type} failed to parse “{literal}”");
            // The two named tokens appear in this order: {available-space} first, then
            // {total-space}, joined by "of".
            TransferAssessmentDriveSpace.AddDescription("en", @"available space: {available-space} of {total-space}");
            TransferAssessmentSecurityError.AddDescription("en", @"a security error led to the backup failure");
            // The three script events are named by phase: start, file error and end.
            TransferAssessmentScriptStart.AddDescription("en", @"backup start script");
            TransferAssessmentScriptFileError.AddDescription("en", @"file error script");
            TransferAssessmentScriptEnd.AddDescription("en", @"backup end script");
            // The NotProcessed entry events open with UpToDate. Then come three parallel grids for
            // schedule timeout, user interruption and error, each with a transferred part and an
            // archived part, followed by single reasons such as too big or not found.
            TransferEntryNotProcessedUpToDate.AddDescription("en", @"up-to-date");
            // The timeout transferred grid has the base event plus six kinds: VirtualDirectory,
            // New, Changed, ReCreated, Corrupted and Associated. Each kind has four variants:
            // plain, Closed, Component and Open. That makes 1 + 6 × 4 = 25 registrations. Closed
            // repeats the plain text, Component appends ", component", and Open appends ", hot".
            TransferEntryNotProcessedTimeoutTransferred.AddDescription("en", @"not transferred: schedule timeout");
            TransferEntryNotProcessedTimeoutTransferredVirtualDirectory.AddDescription("en", @"not transferred: schedule timeout (new folder)");
            TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryClosed.AddDescription("en", @"not transferred: schedule timeout (new folder)");
            TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryComponent.AddDescription("en", @"not transferred: schedule timeout (new folder, component)");
            // Open variants call AddDescription with four arguments. After the text they pass a
            // relative path and a title, the same pair on every Open line in the NotProcessed
            // grids.
            TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryOpen.AddDescription("en", @"not transferred: schedule timeout (new folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedTimeoutTransferredNew.AddDescription("en", @"not transferred: schedule timeout (new file/folder)");
            TransferEntryNotProcessedTimeoutTransferredNewClosed.AddDescription("en", @"not transferred: schedule timeout (new file/folder)");
            TransferEntryNotProcessedTimeoutTransferredNewComponent.AddDescription("en", @"not transferred: schedule timeout (new file/folder, component)");
            TransferEntryNotProcessedTimeoutTransferredNewOpen.AddDescription("en", @"not transferred: schedule timeout (new file/folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedTimeoutTransferredChanged.AddDescription("en", @"not transferred: schedule timeout (modified file/folder)");
            TransferEntryNotProcessedTimeoutTransferredChangedClosed.AddDescription("en", @"not transferred: schedule timeout (modified file/folder)");
            TransferEntryNotProcessedTimeoutTransferredChangedComponent.AddDescription("en", @"not transferred: schedule timeout (modified file/folder, component)");
            TransferEntryNotProcessedTimeoutTransferredChangedOpen.AddDescription("en", @"not transferred: schedule timeout (modified file/folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedTimeoutTransferredReCreated.AddDescription("en", @"not transferred: schedule timeout (file/folder added again)");
            TransferEntryNotProcessedTimeoutTransferredReCreatedClosed.AddDescription("en", @"not transferred: schedule timeout (file/folder added again)");
            TransferEntryNotProcessedTimeoutTransferredReCreatedComponent.AddDescription("en", @"not transferred: schedule timeout (file/folder added again, component)");
            TransferEntryNotProcessedTimeoutTransferredReCreatedOpen.AddDescription("en", @"not transferred: schedule timeout (file/folder added again, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedTimeoutTransferredCorrupted.AddDescription("en", @"not transferred: schedule timeout (file/folder previous version was corrupted)");
            TransferEntryNotProcessedTimeoutTransferredCorruptedClosed.AddDescription("en", @"not transferred: schedule timeout (file/folder previous version was corrupted)");
            TransferEntryNotProcessedTimeoutTransferredCorruptedComponent.AddDescription("en", @"not transferred: schedule timeout (file/folder previous version was corrupted, component)");
            TransferEntryNotProcessedTimeoutTransferredCorruptedOpen.AddDescription("en", @"not transferred: schedule timeout (file/folder previous version was corrupted, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedTimeoutTransferredAssociated.AddDescription("en", @"not transferred: schedule timeout (associated)");
            TransferEntryNotProcessedTimeoutTransferredAssociatedClosed.AddDescription("en", @"not transferred: schedule timeout (associated)");
            TransferEntryNotProcessedTimeoutTransferredAssociatedComponent.AddDescription("en", @"not transferred: schedule timeout (associated, component)");
            TransferEntryNotProcessedTimeoutTransferredAssociatedOpen.AddDescription("en", @"not transferred: schedule timeout (associated, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedTimeoutArchived.AddDescription("en", @"not archived: schedule timeout");
            TransferEntryNotProcessedTimeoutArchivedDeleted.AddDescription("en", "not archived: schedule timeout (deleted file\u00A0/ folder)");
            TransferEntryNotProcessedTimeoutArchivedOutOfSelection.AddDescription("en", "not archived: schedule timeout (unselected file\u00A0/ folder)");
            TransferEntryNotProcessedTimeoutArchivedFilteredOut.AddDescription("en", "not archived: schedule timeout (filtered out file\u00A0/ folder)");
            // The user-interrupted grid mirrors the timeout grid line for line: the same 25
            // transferred entries and 4 archived entries, with "user interrupted" in place of
            // "schedule timeout". Edits to one grid's wording usually need the same edit in the
            // other two.
            TransferEntryNotProcessedInterruptedTransferred.AddDescription("en", @"not transferred: user interrupted");
            TransferEntryNotProcessedInterruptedTransferredVirtualDirectory.AddDescription("en", @"not transferred: user interrupted (new folder)");
            TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryClosed.AddDescription("en", @"not transferred: user interrupted (new folder)");
            TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryComponent.AddDescription("en", @"not transferred: user interrupted (new folder, component)");
            TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryOpen.AddDescription("en", @"not transferred: user interrupted (new folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedInterruptedTransferredNew.AddDescription("en", @"not transferred: user interrupted (new file/folder)");
            TransferEntryNotProcessedInterruptedTransferredNewClosed.AddDescription("en", @"not transferred: user interrupted (new file/folder)");
            TransferEntryNotProcessedInterruptedTransferredNewComponent.AddDescription("en", @"not transferred: user interrupted (new file/folder, component)");
            TransferEntryNotProcessedInterruptedTransferredNewOpen.AddDescription("en", @"not transferred: user interrupted (new file/folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedInterruptedTransferredChanged.AddDescription("en", @"not transferred: user interrupted (modified file/folder)");
            TransferEntryNotProcessedInterruptedTransferredChangedClosed.AddDescription("en", @"not transferred: user interrupted (modified file/folder)");
            TransferEntryNotProcessedInterruptedTransferredChangedComponent.AddDescription("en", @"not transferred: user interrupted (modified file/folder, component)");
            TransferEntryNotProcessedInterruptedTransferredChangedOpen.AddDescription("en", @"not transferred: user interrupted (modified file/folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedInterruptedTransferredReCreated.AddDescription("en", @"not transferred: user interrupted (file/folder added again)");
            TransferEntryNotProcessedInterruptedTransferredReCreatedClosed.AddDescription("en", @"not transferred: user interrupted (file/folder added again)");
            TransferEntryNotProcessedInterruptedTransferredReCreatedComponent.AddDescription("en", @"not transferred: user interrupted (file/folder added again, component)");
            TransferEntryNotProcessedInterruptedTransferredReCreatedOpen.AddDescription("en", @"not transferred: user interrupted (file/folder added again, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedInterruptedTransferredCorrupted.AddDescription("en", @"not transferred: user interrupted (file/folder previous version was corrupted)");
            TransferEntryNotProcessedInterruptedTransferredCorruptedClosed.AddDescription("en", @"not transferred: user interrupted (file/folder previous version was corrupted)");
            TransferEntryNotProcessedInterruptedTransferredCorruptedComponent.AddDescription("en", @"not transferred: user interrupted (file/folder previous version was corrupted, component)");
            TransferEntryNotProcessedInterruptedTransferredCorruptedOpen.AddDescription("en", @"not transferred: user interrupted (file/folder previous version was corrupted, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedInterruptedTransferredAssociated.AddDescription("en", @"not transferred: user interrupted (associated)");
            TransferEntryNotProcessedInterruptedTransferredAssociatedClosed.AddDescription("en", @"not transferred: user interrupted (associated)");
            TransferEntryNotProcessedInterruptedTransferredAssociatedComponent.AddDescription("en", @"not transferred: user interrupted (associated, component)");
            TransferEntryNotProcessedInterruptedTransferredAssociatedOpen.AddDescription("en", @"not transferred: user interrupted (associated, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedInterruptedArchived.AddDescription("en", @"not archived: user interrupted");
            TransferEntryNotProcessedInterruptedArchivedDeleted.AddDescription("en", "not archived: user interrupted (deleted file\u00A0/ folder)");
            TransferEntryNotProcessedInterruptedArchivedOutOfSelection.AddDescription("en", "not archived: user interrupted (unselected file\u00A0/ folder)");
            TransferEntryNotProcessedInterruptedArchivedFilteredOut.AddDescription("en", "not archived: user interrupted (filtered out file\u00A0/ folder)");
            TransferEntryNotProcessedErrorTransferred.AddDescription("en", @"not transferred: ‍error‍");
            TransferEntryNotProcessedErrorTransferredVirtualDirectory.AddDescription("en", @"not transferred: ‍error‍ (new folder)");
            TransferEntryNotProcessedErrorTransferredVirtualDirectoryClosed.AddDescription("en", @"not transferred: ‍error‍ (new folder)");
            TransferEntryNotProcessedErrorTransferredVirtualDirectoryComponent.AddDescription("en", @"not transferred: ‍error‍ (new folder, component)");
            TransferEntryNotProcessedErrorTransferredVirtualDirectoryOpen.AddDescription("en", @"not transferred: ‍error‍ (new folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedErrorTransferredNew.AddDescription("en", @"not transferred: ‍error‍ (new file/folder)");
            TransferEntryNotProcessedErrorTransferredNewClosed.AddDescription("en", @"not transferred: ‍error‍ (new file/folder)");
            TransferEntryNotProcessedErrorTransferredNewComponent.AddDescription("en", @"not transferred: ‍error‍ (new file/folder, component)");
            TransferEntryNotProcessedErrorTransferredNewOpen.AddDescription("en", @"not transferred: ‍error‍ (new file/folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedErrorTransferredChanged.AddDescription("en", @"not transferred: ‍error‍ (modified file/folder)");
            TransferEntryNotProcessedErrorTransferredChangedClosed.AddDescription("en", @"not transferred: ‍error‍ (modified file/folder)");
            TransferEntryNotProcessedErrorTransferredChangedComponent.AddDescription("en", @"not transferred: ‍error‍ (modified file/folder, component)");
            TransferEntryNotProcessedErrorTransferredChangedOpen.AddDescription("en", @"not transferred: ‍error‍ (modified file/folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedErrorTransferredReCreated.AddDescription("en", @"not transferred: ‍error‍ (file/folder added again)");
            TransferEntryNotProcessedErrorTransferredReCreatedClosed.AddDescription("en", @"not transferred: ‍error‍ (file/folder added again)");
            TransferEntryNotProcessedErrorTransferredReCreatedComponent.AddDescription("en", @"not transferred: ‍error‍ (file/folder added again, component)");
            TransferEntryNotProcessedErrorTransferredReCreatedOpen.AddDescription("en", @"not transferred: ‍error‍ (file/folder added again, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedErrorTransferredCorrupted.AddDescription("en", @"not transferred: ‍error‍ (file/folder previous version was corrupted)");
            TransferEntryNotProcessedErrorTransferredCorruptedClosed.AddDescription("en", @"not transferred: ‍error‍ (file/folder previous version was corrupted)");
            TransferEntryNotProcessedErrorTransferredCorruptedComponent.AddDescription("en", @"not transferred: ‍error‍ (file/folder previous version was corrupted, component)");
            TransferEntryNotProcessedErrorTransferredCorruptedOpen.AddDescription("en", @"not transferred: ‍error‍ (file/folder previous version was corrupted, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryNotProcessedErrorTransferredAssociated.AddDescription("en", @"not transferred: ‍error‍ (associated)");
            TransferEntryNotProcessedErrorTransferredAssociatedClosed.AddDescription("en", @"not transferred: ‍error‍ (associated)");
            TransferEntryNotProcessedErrorTransferredAssociatedComponent.AddDescription("en", @"not transferred: ‍error‍ (associated, component)");
            TransferEntryNotProcessedErrorTransferredAssociatedOpen.AddDescription("en", @"not transferred: ‍error‍ (associated, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            // NoHotbackup sits between the transferred and archived error grids and carries no
            // path or title argument, unlike the Open lines above it.
            TransferEntryNotProcessedErrorNoHotbackup.AddDescription("en", @"can’t be transferred when open");
            TransferEntryNotProcessedErrorArchived.AddDescription("en", @"not archived: ‍error‍");
            TransferEntryNotProcessedErrorArchivedDeleted.AddDescription("en", "not archived: \u200Derror\u200D (deleted file\u00A0/ folder)");
            TransferEntryNotProcessedErrorArchivedOutOfSelection.AddDescription("en", "not archived: \u200Derror\u200D (unselected file\u00A0/ folder)");
            TransferEntryNotProcessedErrorArchivedFilteredOut.AddDescription("en", "not archived: \u200Derror\u200D (filtered out file\u00A0/ folder)");
            // The parse errors split into insufficient rights and a generic case. The generic text
            // is just the word error, with the same invisible characters on both sides.
            TransferEntryNotProcessedErrorParse.AddDescription("en", @"unable to read directory");
            TransferEntryNotProcessedErrorParseRights.AddDescription("en", @"insufficient rights");
            TransferEntryNotProcessedErrorParseGeneric.AddDescription("en", @"‍error‍");
            // These are single-reason entry outcomes with no grid. NotFound has three children:
            // vanished between analysis and process, selected but not found, and not a valid path.
            TransferEntryNotProcessedTooBig.AddDescription("en", @"too big to be processed");
            TransferEntryNotProcessedNoVersion.AddDescription("en", @"no version at requested date");
            TransferEntryNotProcessedNotFound.AddDescription("en", @"not found");
            TransferEntryNotProcessedNotFoundVanished.AddDescription("en", @"entry has disappeared between analysis and process");
            TransferEntryNotProcessedNotFoundSelected.AddDescription("en", @"entry was selected but not found");
            TransferEntryNotProcessedNotFoundInvalid.AddDescription("en", @"entry is not a valid path");
            TransferEntryNotProcessedNotEmpty.AddDescription("en", @"directory not empty");
            TransferEntryNotProcessedLocalOnly.AddDescription("en", @"can only be transferred on local replication");
            TransferEntryNotProcessedPathTooLong.AddDescription("en", @"path too long, can’t be processed");
            // The processed grid is larger than the not-processed ones. Each of Closed, Component
            // and Open also has All and Partial children. So a kind has 1 + 3 × 3 = 10 events, and
            // six kinds plus the base make 61 registrations.
            TransferEntryProcessedTransferred.AddDescription("en", @"transferred");
            TransferEntryProcessedTransferredVirtualDirectory.AddDescription("en", @"transferred (new folder)");
            TransferEntryProcessedTransferredVirtualDirectoryClosed.AddDescription("en", @"transferred (new folder)");
            TransferEntryProcessedTransferredVirtualDirectoryClosedAll.AddDescription("en", @"transferred (new folder)");
            // Partial variants append "only main data fork" after the closing parenthesis, outside
            // it. All variants repeat their parent's text unchanged.
            TransferEntryProcessedTransferredVirtualDirectoryClosedPartial.AddDescription("en", @"transferred (new folder) only main data fork");
            TransferEntryProcessedTransferredVirtualDirectoryComponent.AddDescription("en", @"transferred (new folder, component)");
            TransferEntryProcessedTransferredVirtualDirectoryComponentAll.AddDescription("en", @"transferred (new folder, component)");
            TransferEntryProcessedTransferredVirtualDirectoryComponentPartial.AddDescription("en", @"transferred (new folder, component) only main data fork");
            // Only the bare Open event passes the extra path and title. Its OpenAll and
            // OpenPartial children register text alone, a pattern that repeats for every kind in
            // this grid.
            TransferEntryProcessedTransferredVirtualDirectoryOpen.AddDescription("en", @"transferred (new folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryProcessedTransferredVirtualDirectoryOpenAll.AddDescription("en", @"transferred (new folder, hot)");
            TransferEntryProcessedTransferredVirtualDirectoryOpenPartial.AddDescription("en", @"transferred (new folder, hot) only main data fork");
            TransferEntryProcessedTransferredNew.AddDescription("en", @"transferred (new file/folder)");
            TransferEntryProcessedTransferredNewClosed.AddDescription("en", @"transferred (new file/folder)");
            TransferEntryProcessedTransferredNewClosedAll.AddDescription("en", @"transferred (new file/folder)");
            TransferEntryProcessedTransferredNewClosedPartial.AddDescription("en", @"transferred (new file/folder) only main data fork");
            TransferEntryProcessedTransferredNewComponent.AddDescription("en", @"transferred (new file/folder, component)");
            TransferEntryProcessedTransferredNewComponentAll.AddDescription("en", @"transferred (new file/folder, component)");
            TransferEntryProcessedTransferredNewComponentPartial.AddDescription("en", @"transferred (new file/folder, component) only main data fork");
            TransferEntryProcessedTransferredNewOpen.AddDescription("en", @"transferred (new file/folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryProcessedTransferredNewOpenAll.AddDescription("en", @"transferred (new file/folder, hot)");
            TransferEntryProcessedTransferredNewOpenPartial.AddDescription("en", @"transferred (new file/folder, hot) only main data fork");
            TransferEntryProcessedTransferredChanged.AddDescription("en", @"transferred (modified file/folder)");
            TransferEntryProcessedTransferredChangedClosed.AddDescription("en", @"transferred (modified file/folder)");
            TransferEntryProcessedTransferredChangedClosedAll.AddDescription("en", @"transferred (modified file/folder)");
            TransferEntryProcessedTransferredChangedClosedPartial.AddDescription("en", @"transferred (modified file/folder) only main data fork");
            TransferEntryProcessedTransferredChangedComponent.AddDescription("en", @"transferred (modified file/folder, component)");
            TransferEntryProcessedTransferredChangedComponentAll.AddDescription("en", @"transferred (modified file/folder, component)");
            TransferEntryProcessedTransferredChangedComponentPartial.AddDescription("en", @"transferred (modified file/folder, component) only main data fork");
            TransferEntryProcessedTransferredChangedOpen.AddDescription("en", @"transferred (modified file/folder, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryProcessedTransferredChangedOpenAll.AddDescription("en", @"transferred (modified file/folder, hot)");
            TransferEntryProcessedTransferredChangedOpenPartial.AddDescription("en", @"transferred (modified file/folder, hot) only main data fork");
            TransferEntryProcessedTransferredReCreated.AddDescription("en", @"transferred (file/folder added again)");
            TransferEntryProcessedTransferredReCreatedClosed.AddDescription("en", @"transferred (file/folder added again)");
            TransferEntryProcessedTransferredReCreatedClosedAll.AddDescription("en", @"transferred (file/folder added again)");
            TransferEntryProcessedTransferredReCreatedClosedPartial.AddDescription("en", @"transferred (file/folder added again) only main data fork");
            TransferEntryProcessedTransferredReCreatedComponent.AddDescription("en", @"transferred (file/folder added again, component)");
            TransferEntryProcessedTransferredReCreatedComponentAll.AddDescription("en", @"transferred (file/folder added again, component)");
            TransferEntryProcessedTransferredReCreatedComponentPartial.AddDescription("en", @"transferred (file/folder added again, component) only main data fork");
            TransferEntryProcessedTransferredReCreatedOpen.AddDescription("en", @"transferred (file/folder added again, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryProcessedTransferredReCreatedOpenAll.AddDescription("en", @"transferred (file/folder added again, hot)");
            TransferEntryProcessedTransferredReCreatedOpenPartial.AddDescription("en", @"transferred (file/folder added again, hot) only main data fork");
            TransferEntryProcessedTransferredCorrupted.AddDescription("en", @"transferred (file/folder previous version was corrupted)");
            TransferEntryProcessedTransferredCorruptedClosed.AddDescription("en", @"transferred (file/folder previous version was corrupted)");
            TransferEntryProcessedTransferredCorruptedClosedAll.AddDescription("en", @"transferred (file/folder previous version was corrupted)");
            TransferEntryProcessedTransferredCorruptedClosedPartial.AddDescription("en", @"transferred (file/folder previous version was corrupted) only main data fork");
            TransferEntryProcessedTransferredCorruptedComponent.AddDescription("en", @"transferred (file/folder previous version was corrupted, component)");
            TransferEntryProcessedTransferredCorruptedComponentAll.AddDescription("en", @"transferred (file/folder previous version was corrupted, component)");
            TransferEntryProcessedTransferredCorruptedComponentPartial.AddDescription("en", @"transferred (file/folder previous version was corrupted, component) only main data fork");
            TransferEntryProcessedTransferredCorruptedOpen.AddDescription("en", @"transferred (file/folder previous version was corrupted, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryProcessedTransferredCorruptedOpenAll.AddDescription("en", @"transferred (file/folder previous version was corrupted, hot)");
            TransferEntryProcessedTransferredCorruptedOpenPartial.AddDescription("en", @"transferred (file/folder previous version was corrupted, hot) only main data fork");
            TransferEntryProcessedTransferredAssociated.AddDescription("en", @"transferred (associated)");
            TransferEntryProcessedTransferredAssociatedClosed.AddDescription("en", @"transferred (associated)");
            TransferEntryProcessedTransferredAssociatedClosedAll.AddDescription("en", @"transferred (associated)");
            TransferEntryProcessedTransferredAssociatedClosedPartial.AddDescription("en", @"transferred (associated) only main data fork");
            TransferEntryProcessedTransferredAssociatedComponent.AddDescription("en", @"transferred (associated, component)");
            TransferEntryProcessedTransferredAssociatedComponentAll.AddDescription("en", @"transferred (associated, component)");
            TransferEntryProcessedTransferredAssociatedComponentPartial.AddDescription("en", @"transferred (associated, component) only main data fork");
            TransferEntryProcessedTransferredAssociatedOpen.AddDescription("en", @"transferred (associated, hot)", @"backup/faq/hotbackup", "Warnings about hot backup");
            TransferEntryProcessedTransferredAssociatedOpenAll.AddDescription("en", @"transferred (associated, hot)");
            TransferEntryProcessedTransferredAssociatedOpenPartial.AddDescription("en", @"transferred (associated, hot) only main data fork");
            TransferEntryProcessedArchived.AddDescription("en", @"archived");
            TransferEntryProcessedArchivedDeleted.AddDescription("en", "archived (deleted file\u00A0/ folder)");
            TransferEntryProcessedArchivedOutOfSelection.AddDescription("en", "archived (unselected file\u00A0/ folder)");
            TransferEntryProcessedArchivedFilteredOut.AddDescription("en", "archived (filtered out file\u00A0/ folder)");
            // These are two entry events outside the grids: failing to clear the archive
            // attribute, and failing to assign a retention strategy.
            TransferEntryPostProcessNoArchive.AddDescription("en", @"unable to clear archive attribute");
            TransferEntryRetentionError.AddDescription("en", @"error while assigning retention strategy");
            // The quota events split used space by how it was measured: a full server measure,
            // space added by a backup, or space updated by a purge. QuotaAllowed gives the limit
            // side.
            QuotaAllowed.AddDescription("en", @"allowed storage space");
            QuotaMeasured.AddDescription("en", @"used storage space");
            QuotaMeasuredFull.AddDescription("en", @"used storage space measured by server");
            QuotaMeasuredBackup.AddDescription("en", @"used storage space added by backup");
            QuotaMeasuredPurge.AddDescription("en", @"used storage space updated by purge");
            // AdministrationConfigurationAgent and its Local child share one text. Only the Server
            // child adds "(on server)", so local and general changes look the same in English.
            AdministrationConfigurationAgent.AddDescription("en", @"agent configuration changed");
            AdministrationConfigurationAgentLocal.AddDescription("en", @"agent configuration changed");
            AdministrationConfigurationAgentServer.AddDescription("en", @"agent configuration changed (on server)");
            AdministrationStrategyDefinition.AddDescription("en", @"updated strategy");
            // Every account event from Created through SetBackup places the unnamed {} token
            // between "account" and the verb.
            AdministrationAccountCreated.AddDescription("en", @"account {} created");
            AdministrationAccountDisabled.AddDescription("en", @"account {} disabled");
            AdministrationAccountEnabled.AddDescription("en", @"account {} enabled");
            AdministrationAccountSetSupervisor.AddDescription("en", @"account {} set as supervisor");
            AdministrationAccountSetBackup.AddDescription("en", @"account {} set as backup account");
            // This text uses both a named {name} token and the unnamed {}, with the name before
            // the account. DeleteLater and Deleted below carry no token at all.
            AdministrationAccountSetCommonName.AddDescription("en", @"set common name {name} to account {}");
            AdministrationAccountDeleteLater.AddDescription("en", @"account scheduled for deletion");
            AdministrationAccountDeleted.AddDescription("en", @"account deleted");
            // The named {previous-version} comes before the unnamed {}, so the text reads from the
            // old value to the new one.
            SetupUpdate.AddDescription("en", @"agent update from version {previous-version} to {}");
            // Crash is the only event given two English texts. This first call passes just the
            // text. The next passes null for the path and title and selects
            // Log9EventDescriptionKind.Detailed.
            Crash.AddDescription("en", @"unexpected internal error on {}");
            // The detailed text extends the short one with a colon and a {dump} token, and keeps
            // the unnamed {} in the same place. The two crash texts therefore differ only in that
            // suffix.
            Crash.AddDescription("en", @"unexpected internal error on {}: {dump}", null, null, Log9EventDescriptionKind.Detailed);
            // The two supervision events name server response time and server availability.
            // ServerServiceStart reads "starting server" followed by the unnamed {}, and it is the
            // last registration in the method.
            ServerSupervisionPrilanixPing.AddDescription("en", @"server response time");
            ServerSupervisionPrilanixAvailability.AddDescription("en", @"server availability");
            ServerServiceStart.AddDescription("en", @"starting server {}");
        }
    }
}
