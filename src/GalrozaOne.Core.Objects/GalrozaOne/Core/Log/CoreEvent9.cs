using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Values;
using GalrozaOne.Dimensional;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.Core.Log;

// ReSharper disable InconsistentNaming

/// <summary>
/// Table of events
/// </summary>
[EventPart]
public static partial class CoreEvent9
{
    /// <summary>
    /// Backing array of Log9Event instances for this table. It is private and, unlike every
    /// descriptor below, not readonly, so any member of this partial class can replace it after
    /// type initialization.
    /// </summary>
    private static GalrozaOne.Log.Log9Event[] events;
    /// <summary>
    /// Root event, used as a common to all static event parts.
    ///
    /// For "old" code (log7 or earlier), root event is named after the event file name
    /// </summary>
    public static readonly VoidLog9EventDescriptor Root;
    /// <summary>
    /// Event about file transfer in general (version or backup or purge or...)
    /// </summary>
    public static readonly VoidLog9EventDescriptor Transfer;
    /// <summary>
    /// Events about file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessment;
    /// <summary>
    /// Events about the beginning of a file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStart;
    /// <summary>
    /// Events about the beginning of a backup file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartBackup;
    /// <summary>
    /// Events about the beginning of a backup file transfer assessment: manual trigger
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartBackupManual;
    /// <summary>
    /// Events about the beginning of a backup file transfer assessment: scheduled trigger
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartBackupScheduled;
    /// <summary>
    /// Events about the beginning of a backup file transfer assessment: continuous backup
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartBackupContinuous;
    /// <summary>
    /// Events about the beginning of a restore file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartRestore;
    /// <summary>
    /// Events about the beginning of a restore file transfer assessment: related to restore agent
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartRestoreAgent;
    /// <summary>
    /// Events about the beginning of a restore file transfer assessment: related to restore console
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartRestoreConsole;
    /// <summary>
    /// Events about the beginning of a backup file transfer assessment: smart restore on restore check
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSmartRestoreCheck;
    /// <summary>
    /// Events about the beginning of a file transfer assessment: synchronize
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSynchronization;
    /// <summary>
    /// Events about the beginning of a one-way, unlocked file transfer assessment: synchronize
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSynchronizationOneWayUnlocked;
    /// <summary>
    /// Events about the beginning of a one-way file transfer assessment: synchronize
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSynchronizationOneWay;
    /// <summary>
    /// Events about the beginning of a two-way file transfer assessment: synchronize
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSynchronizationTwoWay;
    /// <summary>
    /// Events about the beginning of a file transfer assessment: check data
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartCheck;
    /// <summary>
    /// Events about the beginning of a file transfer assessment: check data: versions
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartCheckVersions;
    /// <summary>
    /// Events about the beginning of a file transfer assessment: check data: nodes
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartCheckNodes;
    /// <summary>
    /// Events about the beginning of a file transfer assessment: quota
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartQuota;
    /// <summary>
    /// Events about the beginning of a file transfer assessment: purge
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartPurge;
    /// <summary>
    /// Events about the end of a file transfer assessment in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEnd;
    /// <summary>
    /// Events about a successful end of a file transfer assessment in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFinished;
    /// <summary>
    /// Events about a user-initiated end of a file transfer assessment in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndUserInterrupted;
    /// <summary>
    /// Events about a scheduled, but timed-out, end of a file transfer assessment in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndScheduleTimeOut;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailure;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a lock, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureLocked;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a lock, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureLockedMaintenance;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a lock, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureLockedIntegration;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a failed script, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScript;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a failed script, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptBackup;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a failed script, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptBackupStart;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a failed script, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptBackupEnd;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a failed script, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptBackupFileError;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a failed script, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptRestore;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a failed script, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptRestoreStart;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of a failed script, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptRestoreEnd;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of network issue, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureConnection;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of server network issue, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureConnectionServer;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of network connection issue, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureConnectionLocal;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of disabled account, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureDisabled;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of another backup (continuous or not) in progress, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureOtherBackup;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a file transfer assessment because of empty selection, in previous Offline Backup protocol versions, for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndNoSelection;
    /// <summary>
    /// Legacy counterpart of TransferAssessmentEndBackupNoEnd, the late end notification sent after
    /// the run was already closed. Like the other non-script LegacyEnd leaves, it carries no value.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndNoEnd;
    /// <summary>
    /// Legacy counterpart of TransferAssessmentEndBackupOtherLock. Its name places it directly
    /// under LegacyEnd, next to NoSelection and NoEnd, rather than under LegacyEndFailure with the
    /// lock failures.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndOtherLock;
    /// <summary>
    /// Events about transfer assessment metrics
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentMetrics;
    /// <summary>
    /// Events about transfer assessment metrics for backups
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentMetricsBackup;
    /// <summary>
    /// Events about transfer assessment metrics for two-way synchronization
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentMetricsSynchronization;
    /// <summary>
    /// Events about transfer assessment metrics for restore purge
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentMetricsPurge;
    /// <summary>
    /// Events about transfer assessment selection sets (each relating to a top-level directory)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SelectionSetsValue> TransferAssessmentSelectionSets;
    /// <summary>
    /// Events about transfer assessment selection sets: definitions, including those which may not actually exist in the file system
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SelectionSetsValue> TransferAssessmentSelectionSetsInvolved;
    /// <summary>
    /// Events about transfer assessment selection sets: only the top-level directories that actually exist on disk
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SelectionSetsValue> TransferAssessmentSelectionSetsProcessed;
    /// <summary>
    /// Events about transfer assessment encryption key
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SerializedValue<ProtectedEncryptionKey>> TransferAssessmentEncryptionKey;
    /// <summary>
    /// Events about transfer assessment selected target
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentTarget;
    /// <summary>
    /// Events about transfer assessment selected target: online transfer
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentTargetOnline;
    /// <summary>
    /// Events about transfer assessment selected target: online transfer, ha
    /// </summary>
    public static readonly ValueLog9EventDescriptor<HostValue> TransferAssessmentTargetOnlineServer;
    /// <summary>
    /// Events about transfer assessment selected target: local transfer
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> TransferAssessmentTargetLocalVolume;
    /// <summary>
    /// Events about transfer assessment selected target: local transfer path
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> TransferAssessmentTargetLocalPath;
    /// <summary>
    /// Events about transfer assessment not usable local target in restore state
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentTargetNoLocal;
    /// <summary>
    /// Events about transfer assessment selected target: first backup on a dedicated hard drive
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> TransferAssessmentTargetDiskFirstBackup;
    /// <summary>
    /// Events about transfer assessment selected target: restore from a dedicated disk
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> TransferAssessmentTargetDiskRestore;
    /// <summary>
    /// Events about transfer assessment: target volume where no target target is found
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentTargetVolumeNotFound;
    /// <summary>
    /// Events about transfer assessment: target volume access is denied
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentTargetAccessDenied;
    /// <summary>
    /// Events about transfer assessment: no target target is found
    /// </summary>
    public static readonly ValueLog9EventDescriptor<BackupTargetValue> TransferAssessmentTargetNotFound;
    /// <summary>
    /// Events about transfer assessment directory cache
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCache;
    /// <summary>
    /// Events about transfer assessment directory cache reset
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCacheReset;
    /// <summary>
    /// Events about transfer assessment directory cache reset: not found
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCacheResetNew;
    /// <summary>
    /// Events about transfer assessment directory cache reset: normal
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCacheResetCleared;
    /// <summary>
    /// Events about transfer assessment directory cache reset: changed
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCacheResetChanged;
    /// <summary>
    /// Events about transfer assessment directory cache reset: corrupted
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCacheResetCorrupted;
    /// <summary>
    /// Events about transfer assessment directory cache active
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCacheActive;
    /// <summary>
    /// Events about next schedule time
    /// </summary>
    public static readonly ValueLog9EventDescriptor<DateTimeValue> TransferAssessmentNextSchedule;
    /// <summary>
    /// Events about transfer assessment content (snapshot)
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentSnapshotContent;
    /// <summary>
    /// The parent SnapshotContent carries no value. The snapshot content itself travels in this
    /// child as an opaque RawValue with no typed structure.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> TransferAssessmentSnapshotContentRaw;
    /// <summary>
    /// Events about the end of a file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEnd;
    /// <summary>
    /// Events about the end of a backup file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackup;
    /// <summary>
    /// Events about a successful end of a backup file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFinished;
    /// <summary>
    /// Events about a user-initiated end of a backup file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupUserInterrupted;
    /// <summary>
    /// Events about a scheduled, but timed-out, end of a backup file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupScheduleTimeOut;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a backup file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailure;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of a lock
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureLocked;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of a lock
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureLockedMaintenance;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of a lock
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureLockedIntegration;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of a failed script
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndBackupFailureScript;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of a failed script
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndBackupFailureScriptStart;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of a failed script
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndBackupFailureScriptEnd;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of a failed script
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndBackupFailureScriptFileError;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of network issue
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureConnection;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of server network issue
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureConnectionServer;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of network connection issue
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureConnectionLocal;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of disabled account
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureDisabled;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of another backup (continuous or not) in progress
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureOtherBackup;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of agent crash
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureAgentCrash;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of agent crash: backup task crash
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureAgentCrashBackup;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of agent crash: snapshot crash
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureAgentCrashBackupSnapshot;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of agent crash: process crash
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureAgentCrashBackupProcess;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of security issue (certificate change)
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureSecurity;
    /// <summary>
    /// Events about a system-initiated but unsuccessful end of a backup file transfer assessment because of empty selection
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupNoSelection;
    /// <summary>
    /// Events about transfer assessment end notification, for late report to backup server after backup already closed
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupNoEnd;
    /// <summary>
    /// Its name places it under EndBackup rather than EndBackupFailure. It therefore sits beside
    /// NoSelection and NoEnd, not with Locked, LockedMaintenance and LockedIntegration.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupOtherLock;
    /// <summary>
    /// Events about a fake backup (just an empty cycle), for reporting
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupCycleFinished;
    /// <summary>
    /// Events about the end of a restore file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestore;
    /// <summary>
    /// Events about a successful end of a restore file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFinished;
    /// <summary>
    /// Events about a user-initiated end of a restore file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreUserInterrupted;
    /// <summary>
    /// Events about a scheduled, but timed-out, end of a restore file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreScheduleTimeOut;
    /// <summary>
    /// Events about a syste-initiated but unsuccessful end of a restore file transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailure;
    /// <summary>
    /// Restore counterparts of the EndBackupFailure lock leaves: a plain lock, then maintenance and
    /// integration locks. None carries a value.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureLocked;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureLockedMaintenance;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureLockedIntegration;
    /// <summary>
    /// Script failures are the only restore end events that carry a value, an IntValue, as for the
    /// backup script failures. Restore declares Start and End script leaves but no FileError leaf.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndRestoreFailureScript;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndRestoreFailureScriptStart;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndRestoreFailureScriptEnd;
    /// <summary>
    /// Connection failure of a restore, split by name into a server-side and a local cause, as on
    /// the backup side. It carries no value.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureConnection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureConnectionServer;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureConnectionLocal;
    /// <summary>
    /// Restore ended because the account was disabled; no value.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureDisabled;
    /// <summary>
    /// Restore ended because another backup, continuous or not, was in progress, as described for
    /// the backup counterpart.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureOtherBackup;
    /// <summary>
    /// The restore selection was empty. Like the backup leaf, it sits under EndRestore and not
    /// under EndRestoreFailure.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreNoSelection;
    /// <summary>
    /// Late end notification after the restore was already closed, mirroring
    /// TransferAssessmentEndBackupNoEnd.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreNoEnd;
    /// <summary>
    /// Same placement as EndBackupOtherLock: named directly under EndRestore, outside the Failure
    /// branch.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreOtherLock;
    /// <summary>
    /// End of a synchronization assessment. This branch has the same finished, user-interrupted,
    /// timed-out and failure leaves as backup and restore. It has no script failure, no
    /// empty-selection and no late-notification leaf, so none of its events carries a value.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronization;
    /// <summary>
    /// A successful end of a synchronization assessment.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFinished;
    /// <summary>
    /// A user-initiated end of a synchronization assessment.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationUserInterrupted;
    /// <summary>
    /// A scheduled, but timed-out, end of a synchronization assessment.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationScheduleTimeOut;
    /// <summary>
    /// A system-initiated but unsuccessful end of a synchronization assessment. The leaves below
    /// name the cause.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailure;
    /// <summary>
    /// Lock causes, in the same order as for backup and restore: plain, maintenance, integration.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureLocked;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureLockedMaintenance;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureLockedIntegration;
    /// <summary>
    /// Network causes of a synchronization failure, server-side or local.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureConnection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureConnectionServer;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureConnectionLocal;
    /// <summary>
    /// Synchronization ended because the account was disabled.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureDisabled;
    /// <summary>
    /// Synchronization ended because another backup, continuous or not, was in progress.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureOtherBackup;
    /// <summary>
    /// Named directly under EndSynchronization, outside the Failure branch, as the backup and
    /// restore OtherLock leaves are.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationOtherLock;
    /// <summary>
    /// End of a check run. Only CheckVersions is declared below it, while the start side declares
    /// both CheckVersions and CheckNodes, so a nodes check has no end event of its own in this
    /// table.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndCheck;
    /// <summary>
    /// Events about a "check data" end
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndCheckVersions;
    /// <summary>
    /// Events about a "check quota" end
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndQuota;
    /// <summary>
    /// Events about a "purge history" end
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndPurge;
    /// <summary>
    /// Details about backup schedule timeout computing
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentBackupScheduleTimeout;
    /// <summary>
    /// Events about an event
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEvent;
    /// <summary>
    /// Events about an event: sent after a parallel context ended
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEventParallelContextEnd;
    /// <summary>
    /// Events about a configuration error that makes the transfer assessment fail
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentConfigurationError;
    /// <summary>
    /// Events about a configuration error that makes the transfer assessment fail: could not parse the value
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentConfigurationErrorParse;
    /// <summary>
    /// Event about the available space left on the drive (backup or not)
    ///
    /// This event can happen several times per backup
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> TransferAssessmentDriveSpace;
    /// <summary>
    /// Events about security (i.e. certificate) in a transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentSecurity;
    /// <summary>
    /// Events about a security error in a transfer assessment
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentSecurityError;
    /// <summary>
    /// Events about the running of a script in a transfer assessment
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> TransferAssessmentScript;
    /// <summary>
    /// Events about the running of a script in a transfer assessment
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> TransferAssessmentScriptStart;
    /// <summary>
    /// Events about the running of a script in a transfer assessment
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> TransferAssessmentScriptFileError;
    /// <summary>
    /// Events about the running of a script in a transfer assessment
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> TransferAssessmentScriptEnd;
    /// <summary>
    /// Events about file transfer (backup or restore, version or copy)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntry;
    /// <summary>
    /// Events about a file that has not been transferred for some reason (error, file not found, disabled account, ...)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessed;
    /// <summary>
    /// Events about a file that has not been transferred for some reason: up to date (no change for last backup)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedUpToDate;
    /// <summary>
    /// Events about a file that has not been transferred for some reason: the associated folder here plan has been timeout'ed
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeout;
    /// <summary>
    /// Entry that timed out while part of a transfer. The type arguments after ProtectedPathValue
    /// drop by one per level. This node takes Event9Transfer and Event9TransferMode. Its six
    /// children (VirtualDirectory, New, Changed, ReCreated, Corrupted, Associated) take only
    /// Event9TransferMode. Their Closed, Component and Open leaves are plain value descriptors,
    /// which gives 6 × 3 = 18 leaves.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Transfer, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferred;
    /// <summary>
    /// Virtual-directory kind of timed-out transfer. Its three leaves split it into Closed,
    /// Component or Open.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferredVirtualDirectory;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryOpen;
    /// <summary>
    /// New entry that timed out during transfer. It has the same Closed, Component and Open leaves
    /// as its siblings.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferredNew;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredNewClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredNewComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredNewOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferredChanged;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredChangedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredChangedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredChangedOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferredReCreated;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredReCreatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredReCreatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredReCreatedOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferredCorrupted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredCorruptedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredCorruptedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredCorruptedOpen;
    /// <summary>
    /// Associated kind, the last of the six kinds under Transferred. It has the same three leaves.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferredAssociated;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredAssociatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredAssociatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredAssociatedOpen;
    /// <summary>
    /// Timed-out entries that concern archiving rather than transfer. Its only type argument
    /// besides the path is Event9Archive, and it has three plain leaves: Deleted, OutOfSelection
    /// and FilteredOut.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Archive> TransferEntryNotProcessedTimeoutArchived;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutArchivedDeleted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutArchivedOutOfSelection;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutArchivedFilteredOut;
    /// <summary>
    /// Events about a file that has not been transferred for some reason: the backup or restore has been interrupted
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterrupted;
    /// <summary>
    /// The Transferred and Archived subtrees repeat here under Interrupted, with the same names and
    /// type arguments as under Timeout. Each copy is declared on its own, so a leaf added to one
    /// copy has no counterpart in the others until it is declared there too.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Transfer, Event9TransferMode> TransferEntryNotProcessedInterruptedTransferred;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedInterruptedTransferredVirtualDirectory;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedInterruptedTransferredNew;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredNewClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredNewComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredNewOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedInterruptedTransferredChanged;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredChangedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredChangedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredChangedOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedInterruptedTransferredReCreated;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredReCreatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredReCreatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredReCreatedOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedInterruptedTransferredCorrupted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredCorruptedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredCorruptedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredCorruptedOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedInterruptedTransferredAssociated;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredAssociatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredAssociatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedTransferredAssociatedOpen;
    /// <summary>
    /// Archived under Interrupted, with the same three leaves as under Timeout.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Archive> TransferEntryNotProcessedInterruptedArchived;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedArchivedDeleted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedArchivedOutOfSelection;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedArchivedFilteredOut;
    /// <summary>
    /// Events about a file that could not be transferred for some reason (error, file not found, disabled account, ...)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedError;
    /// <summary>
    /// The same Transferred and Archived subtrees again, this time under Error. Error also has
    /// siblings of its own: NoHotbackup and the Parse branch.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Transfer, Event9TransferMode> TransferEntryNotProcessedErrorTransferred;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedErrorTransferredVirtualDirectory;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredVirtualDirectoryClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredVirtualDirectoryComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredVirtualDirectoryOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedErrorTransferredNew;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredNewClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredNewComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredNewOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedErrorTransferredChanged;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredChangedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredChangedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredChangedOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedErrorTransferredReCreated;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredReCreatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredReCreatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredReCreatedOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedErrorTransferredCorrupted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredCorruptedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredCorruptedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredCorruptedOpen;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedErrorTransferredAssociated;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredAssociatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredAssociatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorTransferredAssociatedOpen;
    /// <summary>
    /// Error leaf that sits outside both Transferred and Archived. Like the other leaves, it
    /// carries only the protected path.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorNoHotbackup;
    /// <summary>
    /// Archived under Error, with the same three leaves as under Timeout and Interrupted.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Archive> TransferEntryNotProcessedErrorArchived;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorArchivedDeleted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorArchivedOutOfSelection;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorArchivedFilteredOut;
    /// <summary>
    /// Parse errors on an entry, split into a Rights leaf and a Generic leaf. All three carry only
    /// the protected path.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorParse;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorParseRights;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorParseGeneric;
    /// <summary>
    /// Events about a file that could not be transferred for some reason: the file is too big
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTooBig;
    /// <summary>
    /// Plain not-processed reason directly under NotProcessed, beside TooBig and PathTooLong. It
    /// has no Transferred or Archived subtree.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNoVersion;
    /// <summary>
    /// Not-found entry, refined by name into Vanished, Selected and Invalid. Parent and children
    /// all carry only the protected path.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotFound;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotFoundVanished;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotFoundSelected;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotFoundInvalid;
    /// <summary>
    /// NotEmpty and LocalOnly are further plain not-processed reasons with no children.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotEmpty;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedLocalOnly;
    /// <summary>
    /// Events about a file that could not be transferred for some reason: the path is too long
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedPathTooLong;
    /// <summary>
    /// Events about a file that was transferred
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessed;
    /// <summary>
    /// Processed entries add a third choice, Event9TransferForks, with All and Partial leaves under
    /// each Closed, Component and Open node. The type arguments drop by one per level: four here,
    /// three on each of the six kinds, two on Closed/Component/Open, and only the path on
    /// All/Partial. That makes 6 kinds × 3 modes × 2 forks = 36 leaves under this node.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Transfer, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferred;
    /// <summary>
    /// Virtual-directory kind under Processed. Unlike the not-processed copies, each Closed,
    /// Component and Open node here is itself dynamic and ends in All or Partial.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferredVirtualDirectory;
    /// <summary>
    /// Closed mode, split by forks into All and Partial.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredVirtualDirectoryClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryClosedAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryClosedPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredVirtualDirectoryComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryComponentAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryComponentPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredVirtualDirectoryOpen;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryOpenAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryOpenPartial;
    /// <summary>
    /// New kind, with the same 3 modes × 2 forks = 6 leaves as every other kind under Processed.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferredNew;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredNewClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredNewClosedAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredNewClosedPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredNewComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredNewComponentAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredNewComponentPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredNewOpen;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredNewOpenAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredNewOpenPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferredChanged;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredChangedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredChangedClosedAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredChangedClosedPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredChangedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredChangedComponentAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredChangedComponentPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredChangedOpen;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredChangedOpenAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredChangedOpenPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferredReCreated;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredReCreatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredReCreatedClosedAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredReCreatedClosedPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredReCreatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredReCreatedComponentAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredReCreatedComponentPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredReCreatedOpen;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredReCreatedOpenAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredReCreatedOpenPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferredCorrupted;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredCorruptedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredCorruptedClosedAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredCorruptedClosedPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredCorruptedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredCorruptedComponentAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredCorruptedComponentPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredCorruptedOpen;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredCorruptedOpenAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredCorruptedOpenPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferredAssociated;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredAssociatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredAssociatedClosedAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredAssociatedClosedPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredAssociatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredAssociatedComponentAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredAssociatedComponentPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredAssociatedOpen;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredAssociatedOpenAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredAssociatedOpenPartial;
    /// <summary>
    /// Archived under Processed, the fourth copy of this node. There is no forks level here, only
    /// the plain Deleted, OutOfSelection and FilteredOut leaves.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Archive> TransferEntryProcessedArchived;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedArchivedDeleted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedArchivedOutOfSelection;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedArchivedFilteredOut;
    /// <summary>
    /// PostProcess sits directly under TransferEntry, beside NotProcessed and Processed, so it is
    /// neither outcome. Its only child is NoArchive.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryPostProcess;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryPostProcessNoArchive;
    /// <summary>
    /// Retention, with an Error child, also sits directly under TransferEntry. Both carry only the
    /// protected path.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryRetention;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryRetentionError;
    /// <summary>
    /// Events about the service life
    /// </summary>
    public static readonly VoidLog9EventDescriptor Service;
    /// <summary>
    /// Events about the beginning of the service
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceStart;
    /// <summary>
    /// Events about the service keeping alive
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceKeepalive;
    /// <summary>
    /// Events about the service being in idle state
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceKeepaliveIdle;
    /// <summary>
    /// Events about the service keeping alive: backup connection
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceKeepaliveBackup;
    /// <summary>
    /// Events about the service keeping alive: restore connection
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceKeepaliveRestore;
    /// <summary>
    /// Events about the end of the service
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceStop;
    /// <summary>
    /// Events about the end of the service because of service stop
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceStopService;
    /// <summary>
    /// Events about the end of the service because of computer state
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceStopComputer;
    /// <summary>
    /// Events about the end of the service because of computer shutdown
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceStopComputerShutdown;
    /// <summary>
    /// Events about the end of the service because of computer hibernate
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceStopComputerHibernate;
    /// <summary>
    /// Events about the reverse proxy
    /// </summary>
    public static readonly VoidLog9EventDescriptor ReverseProxy;
    /// <summary>
    /// Events about quota
    /// </summary>
    public static readonly VoidLog9EventDescriptor Quota;
    /// <summary>
    /// Events about allowed size (quota)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaAllowed;
    /// <summary>
    /// Events about measured size (quota)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaMeasured;
    /// <summary>
    /// Events about measured size, full quota computation (quota)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaMeasuredFull;
    /// <summary>
    /// Events about measured size, quota after backup (quota)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaMeasuredBackup;
    /// <summary>
    /// Events about measured size, quota after purge (quota)
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaMeasuredPurge;
    /// <summary>
    /// Events about administration
    /// </summary>
    public static readonly VoidLog9EventDescriptor Administration;
    /// <summary>
    /// Events about server configuration
    /// </summary>
    public static readonly VoidLog9EventDescriptor AdministrationConfiguration;
    /// <summary>
    /// Events about server-to-agent configuration
    /// </summary>
    public static readonly VoidLog9EventDescriptor AdministrationConfigurationAgent;
    /// <summary>
    /// Events about server-to-agent local configuration
    /// </summary>
    public static readonly VoidLog9EventDescriptor AdministrationConfigurationAgentLocal;
    /// <summary>
    /// Events about server-to-agent configuration, forwarded to server side
    /// </summary>
    public static readonly VoidLog9EventDescriptor AdministrationConfigurationAgentServer;
    /// <summary>
    /// Events about backup strategy
    /// </summary>
    public static readonly VoidLog9EventDescriptor AdministrationStrategy;
    /// <summary>
    /// Events about backup strategy definition
    /// </summary>
    public static readonly VoidLog9EventDescriptor AdministrationStrategyDefinition;
    /// <summary>
    /// Events about backup strategy assignment
    /// </summary>
    public static readonly VoidLog9EventDescriptor AdministrationStrategyAssignment;
    /// <summary>
    /// Events about "account" administration
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccount;
    /// <summary>
    /// Events about account creation
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccountCreated;
    /// <summary>
    /// Events about account disabling
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccountDisabled;
    /// <summary>
    /// Events about account enabling
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccountEnabled;
    /// <summary>
    /// Events about account supervisor update
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccountSetSupervisor;
    /// <summary>
    /// Events about account backup update
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccountSetBackup;
    /// <summary>
    /// Events about account backup common name
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccountSetCommonName;
    /// <summary>
    /// Events about account delete later
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccountDeleteLater;
    /// <summary>
    /// Events about account deletion
    /// </summary>
    public static readonly ValueLog9EventDescriptor<AccountNameValue> AdministrationAccountDeleted;
    /// <summary>
    /// Events about system
    /// </summary>
    public static readonly VoidLog9EventDescriptor System;
    /// <summary>
    /// Events about OS status (eg. after a system update)
    /// </summary>
    public static readonly VoidLog9EventDescriptor SystemStatus;
    /// <summary>
    /// Events about setup of the server
    /// </summary>
    public static readonly VoidLog9EventDescriptor Setup;
    /// <summary>
    /// Events about update of the server
    /// </summary>
    public static readonly ValueLog9EventDescriptor<VersionValue> SetupUpdate;
    /// <summary>
    /// Top-level crash event. It has no void parent group and carries its details as an
    /// unstructured RawValue.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> Crash;
    /// <summary>
    /// Events about server-side events
    /// </summary>
    public static readonly VoidLog9EventDescriptor Server;
    /// <summary>
    /// Events about generic server events
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerGeneric;
    /// <summary>
    /// Events about server legacy storage
    /// Legacy storage includes storage from Tab4 and before, on quota-enabled storages
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerLegacyStorage;
    /// <summary>
    /// Events about supervision: storage: legacy accounts
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerLegacyStorageAccounts;
    /// <summary>
    /// Events about client quota: allowed size
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerLegacyStorageAccountsAllowed;
    /// <summary>
    /// Events about client quota: measured size
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerLegacyStorageAccountsMeasured;
    /// <summary>
    /// Events about server and its environment
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervision;
    /// <summary>
    /// Events about server and its environment: storage space
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervisionStorage;
    /// <summary>
    /// Events about supervision: storage space on system storage
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervisionStorageSystem;
    /// <summary>
    /// Events about allowed storage space on system storage
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerSupervisionStorageSystemAllowed;
    /// <summary>
    /// Events about measured storage space on system storage
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerSupervisionStorageSystemMeasured;
    /// <summary>
    /// Events about measured storage space on system storage, as percentage of allowed
    /// </summary>
    public static readonly ValueLog9EventDescriptor<NumericValue<decimal>> ServerSupervisionStorageSystemPercentMeasured;
    /// <summary>
    /// Events about supervision: storage on accounts space
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervisionStorageAccounts;
    /// <summary>
    /// Events about allowed storage space on accounts storage
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerSupervisionStorageAccountsAllowed;
    /// <summary>
    /// Events about measured storage space on accounts storage
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerSupervisionStorageAccountsMeasured;
    /// <summary>
    /// Events about measured storage space on accounts storage, as percentage of allowed
    /// </summary>
    public static readonly ValueLog9EventDescriptor<NumericValue<decimal>> ServerSupervisionStorageAccountsPercentMeasured;
    /// <summary>
    /// Events about date of 90% account storage usage
    /// </summary>
    public static readonly ValueLog9EventDescriptor<DateTimeValue> ServerSupervisionStorageAccounts90PercentFull;
    /// <summary>
    /// Events about date of 100% account storage usage
    /// </summary>
    public static readonly ValueLog9EventDescriptor<DateTimeValue> ServerSupervisionStorageAccounts100PercentFull;
    /// <summary>
    /// Events about supervision: server load
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervisionLoad;
    /// <summary>
    /// Events about system CPU load
    /// </summary>
    public static readonly ValueLog9EventDescriptor<NumericValue<decimal>> ServerSupervisionLoadCpu;
    /// <summary>
    /// Events about Prilanix (Azure server) supervision
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervisionPrilanix;
    /// <summary>
    /// Events about Prilanix (Azure server) ping
    /// </summary>
    public static readonly ValueLog9EventDescriptor<DurationValue> ServerSupervisionPrilanixPing;
    /// <summary>
    /// Events about Prilanix (Azure server) availability over a 'from' day
    /// </summary>
    public static readonly ValueLog9EventDescriptor<BoolValue> ServerSupervisionPrilanixAvailability;
    /// <summary>
    /// RAID supervision event under ServerSupervision. Unlike Storage and Load, it is a single
    /// RawValue event with no void grouping node and no typed children.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> ServerSupervisionRaid;
    /// <summary>
    /// Void grouping node for server service events. Its only child is ServerServiceStart.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerService;
    /// <summary>
    /// Service start carries a LiteralValuesArray of HostValue, so one event can list several
    /// hosts. TransferAssessmentTargetOnlineServer carries a single HostValue instead.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<LiteralValuesArray<HostValue>> ServerServiceStart;
}
