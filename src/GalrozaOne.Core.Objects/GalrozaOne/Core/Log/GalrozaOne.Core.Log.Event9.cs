/*
 * Declares a static catalogue of log event descriptors as public static readonly fields of Event9,
 * one field per event name, and the names form a tree by prefix: a child mostly adds one word to
 * its parent's name, from top-level groups such as Transfer, Service, Quota, Administration,
 * System, Setup and Server down to leaves. The descriptor type of each field fixes the payload
 * shape. VoidLog9EventDescriptor takes no type argument, ValueLog9EventDescriptor names one value
 * type, and DynamicValueLog9EventDescriptor names a value type followed by one to three further
 * type arguments. In the TransferEntry branches those extra type arguments drop by one at each
 * level down, so the leaves are plain ValueLog9EventDescriptor<ProtectedPathValue>. Because the
 * descriptor fields are static readonly, their references can only be set during type
 * initialisation and stay fixed afterwards, so callers only read them.
 */
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;
using GalrozaOne.Core.Values;
using GalrozaOne.Core.Objects;
using GalrozaOne.Dimensional;
using GalrozaOne.Annotations;
namespace GalrozaOne.Core.Log
{
  /// <summary>
  /// Event definitions.
  /// </summary>
  [EventPart]
  public static partial class Event9
  {
    /// <summary>
    /// No other field's name begins with Root, so in the naming tree it stands alone and does not
    /// sit above the Transfer, Service or Server branches. Like the other descriptor fields it is
    /// static readonly, so once the type has been initialised every reader of Event9.Root sees the
    /// same reference.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Root;
    /// <summary>
    /// Transfer heads the largest branch: every field from here down to TransferEntryRetentionError
    /// starts with Transfer and falls under either TransferAssessment or TransferEntry. The group
    /// itself is a Void descriptor, even though many events below it name a value type.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Transfer;
    /// <summary>
    /// TransferAssessment covers the fields down to TransferAssessmentConfigurationErrorParse:
    /// Start, LegacyEnd, Metrics, SelectionSets, EncryptionKey, Target, DirectoryCache,
    /// NextSchedule, SnapshotContent, End, BackupScheduleTimeout, Event and ConfigurationError.
    /// Unlike TransferEntry, its events do not share one value type, so each new child has to
    /// choose its own.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessment;
    /// <summary>
    /// Start splits into Backup (Manual, Scheduled, Continuous), Restore (Agent, Console),
    /// SmartRestoreCheck, Synchronization (OneWayUnlocked, OneWay, TwoWay), Check, Quota and Purge.
    /// Every start descriptor down to TransferAssessmentStartPurge is Void.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStart;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartBackup;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartBackupManual;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartBackupScheduled;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartBackupContinuous;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartRestore;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartRestoreAgent;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartRestoreConsole;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSmartRestoreCheck;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSynchronization;
    /// <summary>
    /// OneWayUnlocked is declared ahead of OneWay even though its name extends OneWay. Declaration
    /// order here does not strictly follow the prefix tree, so find a parent by its name rather
    /// than by its position.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSynchronizationOneWayUnlocked;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSynchronizationOneWay;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartSynchronizationTwoWay;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartCheck;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartQuota;
    public static readonly VoidLog9EventDescriptor TransferAssessmentStartPurge;
    /// <summary>
    /// LegacyEnd hangs its outcomes directly off itself, with no Backup, Restore or Synchronization
    /// level: Finished, UserInterrupted, ScheduleTimeOut, Failure, NoSelection, NoEnd and
    /// OtherLock. The same outcome names recur under EndBackup and EndRestore, so adding an outcome
    /// to one tree does not add it to the other.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEnd;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFinished;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndUserInterrupted;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndScheduleTimeOut;
    /// <summary>
    /// Failure splits into Locked (Maintenance, Integration), Script, Connection (Server, Local),
    /// Disabled and OtherBackup. The same five sub-branches reappear under EndBackupFailure and
    /// EndRestoreFailure, while EndSynchronizationFailure has all of them except Script.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailure;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureLocked;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureLockedMaintenance;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureLockedIntegration;
    /// <summary>
    /// The script failures are the only LegacyEnd events that name a value type: the group, its
    /// Backup and Restore nodes and their leaves are all ValueLog9EventDescriptor&lt;IntValue&gt;.
    /// Here the script branch is split by Backup (Start, End, FileError) and Restore (Start, End),
    /// one level deeper than the script branch under EndBackupFailure.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScript;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptBackup;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptBackupStart;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptBackupEnd;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptBackupFileError;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptRestore;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptRestoreStart;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentLegacyEndFailureScriptRestoreEnd;
    /// <summary>
    /// Connection and its Server and Local children are Void at every level. Unlike the Script
    /// group just above, no value type goes with a connection failure.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureConnection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureConnectionServer;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureConnectionLocal;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureDisabled;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndFailureOtherBackup;
    /// <summary>
    /// NoSelection, NoEnd and OtherLock sit directly under LegacyEnd rather than under Failure.
    /// EndBackup and EndRestore carry the same three, while EndSynchronization keeps only
    /// OtherLock.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndNoSelection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndNoEnd;
    public static readonly VoidLog9EventDescriptor TransferAssessmentLegacyEndOtherLock;
    /// <summary>
    /// Metrics is a Void group with Backup, Synchronization and Purge children, all Void as well.
    /// Unlike Start and End it has no Restore, Check or Quota child.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentMetrics;
    public static readonly VoidLog9EventDescriptor TransferAssessmentMetricsBackup;
    public static readonly VoidLog9EventDescriptor TransferAssessmentMetricsSynchronization;
    public static readonly VoidLog9EventDescriptor TransferAssessmentMetricsPurge;
    /// <summary>
    /// SelectionSets and both its children, Involved and Processed, name SelectionSetsValue. Here
    /// the parent names the same value type as its leaves instead of being Void like most groups.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SelectionSetsValue> TransferAssessmentSelectionSets;
    public static readonly ValueLog9EventDescriptor<SelectionSetsValue> TransferAssessmentSelectionSetsInvolved;
    public static readonly ValueLog9EventDescriptor<SelectionSetsValue> TransferAssessmentSelectionSetsProcessed;
    /// <summary>
    /// EncryptionKey is the only descriptor whose value type is a SerializedValue, here wrapping
    /// ProtectedEncryptionKey. No other field's name extends it.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SerializedValue<ProtectedEncryptionKey>> TransferAssessmentEncryptionKey;
    /// <summary>
    /// Target is a Void group whose children mix value types. OnlineServer names HostValue,
    /// LocalVolume names RawValue, and LocalPath, DiskFirstBackup and DiskRestore name PathValue.
    /// Online, NoLocal and VolumeNotFound name none. When adding a target event, match the value
    /// type of the sibling it most resembles.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentTarget;
    public static readonly VoidLog9EventDescriptor TransferAssessmentTargetOnline;
    public static readonly ValueLog9EventDescriptor<HostValue> TransferAssessmentTargetOnlineServer;
    /// <summary>
    /// LocalVolume is one of only two RawValue descriptors. The other is
    /// TransferAssessmentSnapshotContentRaw.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<RawValue> TransferAssessmentTargetLocalVolume;
    public static readonly ValueLog9EventDescriptor<PathValue> TransferAssessmentTargetLocalPath;
    public static readonly VoidLog9EventDescriptor TransferAssessmentTargetNoLocal;
    /// <summary>
    /// DiskFirstBackup and DiskRestore use PathValue, whereas every TransferEntry event uses
    /// ProtectedPathValue. These are two distinct type arguments, so a new path event should take
    /// whichever one its branch already uses.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> TransferAssessmentTargetDiskFirstBackup;
    public static readonly ValueLog9EventDescriptor<PathValue> TransferAssessmentTargetDiskRestore;
    public static readonly VoidLog9EventDescriptor TransferAssessmentTargetVolumeNotFound;
    /// <summary>
    /// DirectoryCache is a Void group with two Void children, Reset and Active.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCache;
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCacheReset;
    public static readonly VoidLog9EventDescriptor TransferAssessmentDirectoryCacheActive;
    /// <summary>
    /// NextSchedule is the only DateTimeValue descriptor under Transfer. The only others are the
    /// two PercentFull events under ServerSupervisionStorageAccounts.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<DateTimeValue> TransferAssessmentNextSchedule;
    /// <summary>
    /// SnapshotContent is Void and its single child Raw names RawValue, so the group event names no
    /// value type while its child does.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentSnapshotContent;
    public static readonly ValueLog9EventDescriptor<RawValue> TransferAssessmentSnapshotContentRaw;
    /// <summary>
    /// End splits into Backup, Restore and Synchronization, which have full outcome subtrees, and
    /// Check, Quota and Purge, which are Void leaves with no children.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEnd;
    /// <summary>
    /// EndBackup repeats the LegacyEnd outcome set: Finished, UserInterrupted, ScheduleTimeOut,
    /// Failure (with Locked, Script, Connection, Disabled and OtherBackup), NoSelection, NoEnd and
    /// OtherLock. Only the Script group names a value type.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackup;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFinished;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupUserInterrupted;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupScheduleTimeOut;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailure;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureLocked;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureLockedMaintenance;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureLockedIntegration;
    /// <summary>
    /// The backup script failure group and its Start, End and FileError leaves all name IntValue.
    /// Unlike the LegacyEnd version, there is no Backup level between Script and its leaves.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndBackupFailureScript;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndBackupFailureScriptStart;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndBackupFailureScriptEnd;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndBackupFailureScriptFileError;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureConnection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureConnectionServer;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureConnectionLocal;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureDisabled;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupFailureOtherBackup;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupNoSelection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupNoEnd;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndBackupOtherLock;
    /// <summary>
    /// EndRestore has the same outcomes as EndBackup, including FailureOtherBackup, with one
    /// difference: its Script group has only Start and End and no FileError leaf.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestore;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFinished;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreUserInterrupted;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreScheduleTimeOut;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailure;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureLocked;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureLockedMaintenance;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureLockedIntegration;
    /// <summary>
    /// The restore script failure group and its Start and End leaves name IntValue, the same value
    /// type as every other Script descriptor in this class.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndRestoreFailureScript;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndRestoreFailureScriptStart;
    public static readonly ValueLog9EventDescriptor<IntValue> TransferAssessmentEndRestoreFailureScriptEnd;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureConnection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureConnectionServer;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureConnectionLocal;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureDisabled;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreFailureOtherBackup;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreNoSelection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreNoEnd;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndRestoreOtherLock;
    /// <summary>
    /// EndSynchronization keeps Finished, UserInterrupted, ScheduleTimeOut, Failure and OtherLock.
    /// Its Failure has no Script group, and it has no NoSelection or NoEnd, so every one of its
    /// descriptors is Void.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronization;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFinished;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationUserInterrupted;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationScheduleTimeOut;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailure;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureLocked;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureLockedMaintenance;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureLockedIntegration;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureConnection;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureConnectionServer;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureConnectionLocal;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureDisabled;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationFailureOtherBackup;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndSynchronizationOtherLock;
    /// <summary>
    /// Check, Quota and Purge end the End branch as Void leaves. No field's name extends any of
    /// them.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndCheck;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndQuota;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEndPurge;
    /// <summary>
    /// The name is spelled Timeout here, whereas the End and LegacyEnd branches spell
    /// ScheduleTimeOut, so a case-sensitive text search for one spelling will not find the other.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentBackupScheduleTimeout;
    /// <summary>
    /// Event is a Void group whose only child is ParallelContextEnd, also Void.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentEvent;
    public static readonly VoidLog9EventDescriptor TransferAssessmentEventParallelContextEnd;
    /// <summary>
    /// ConfigurationError and its child Parse are both Void. They differ from
    /// TransferEntryNotProcessedErrorParse, which names ProtectedPathValue.
    /// </summary>
    public static readonly VoidLog9EventDescriptor TransferAssessmentConfigurationError;
    public static readonly VoidLog9EventDescriptor TransferAssessmentConfigurationErrorParse;
    /// <summary>
    /// Every descriptor from TransferEntry down to TransferEntryRetentionError names
    /// ProtectedPathValue, as its only type argument or as the first one of a Dynamic descriptor.
    /// Its direct children are NotProcessed, Processed, PostProcess and Retention.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntry;
    /// <summary>
    /// NotProcessed splits into UpToDate, Timeout, Interrupted, Error, TooBig, NoVersion, NotFound,
    /// NotEmpty and LocalOnly. Only Timeout, Interrupted and Error contain Dynamic descriptors.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedUpToDate;
    /// <summary>
    /// Timeout holds a Transferred subtree and an Archived subtree, 30 descriptors in all including
    /// this one. Interrupted and Error repeat that layout, but each set is declared on its own, so
    /// a category added to one does not appear in the others.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeout;
    /// <summary>
    /// The Transferred node names Event9Transfer and Event9TransferMode after ProtectedPathValue,
    /// and there are exactly two levels of names below it. For example, TimeoutTransferred takes
    /// (Event9Transfer, Event9TransferMode), TimeoutTransferredNew takes (Event9TransferMode), and
    /// TimeoutTransferredNewOpen takes no extra argument. Each extra type argument lines up with
    /// one further level of names.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Transfer, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferred;
    /// <summary>
    /// VirtualDirectory is the first of six categories, followed by New, Changed, ReCreated,
    /// Corrupted and Associated. The same six appear in this order under every Transferred node,
    /// and each names Event9TransferMode and has the leaves Closed, Component and Open.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferredVirtualDirectory;
    /// <summary>
    /// The Closed, Component and Open leaves are plain
    /// ValueLog9EventDescriptor&lt;ProtectedPathValue&gt;, since no level of names remains below
    /// them.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryOpen;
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
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode> TransferEntryNotProcessedTimeoutTransferredAssociated;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredAssociatedClosed;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredAssociatedComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutTransferredAssociatedOpen;
    /// <summary>
    /// Archived names Event9Archive as its single extra type argument and has one level below it:
    /// the plain leaves Deleted, OutOfSelection and FilteredOut. The same four-descriptor shape
    /// appears under Interrupted, Error and Processed.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Archive> TransferEntryNotProcessedTimeoutArchived;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutArchivedDeleted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutArchivedOutOfSelection;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTimeoutArchivedFilteredOut;
    /// <summary>
    /// Interrupted mirrors the Timeout block line for line: a Transferred node with Event9Transfer
    /// and Event9TransferMode, six categories of three leaves each, then Archived with its three
    /// leaves.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterrupted;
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
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Archive> TransferEntryNotProcessedInterruptedArchived;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedArchivedDeleted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedArchivedOutOfSelection;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedInterruptedArchivedFilteredOut;
    /// <summary>
    /// Error has the same Transferred and Archived layout as Timeout and Interrupted. It also adds
    /// NoHotbackup between them and a Parse group after Archived.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedError;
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
    /// NoHotbackup is a plain ProtectedPathValue descriptor with no children. It exists only under
    /// Error.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorNoHotbackup;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Archive> TransferEntryNotProcessedErrorArchived;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorArchivedDeleted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorArchivedOutOfSelection;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorArchivedFilteredOut;
    /// <summary>
    /// Parse and its children Rights and Generic all name ProtectedPathValue, unlike the Void
    /// TransferAssessmentConfigurationErrorParse.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorParse;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorParseRights;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedErrorParseGeneric;
    /// <summary>
    /// TooBig, NoVersion, NotFound (with Vanished and Selected), NotEmpty and LocalOnly are plain
    /// ProtectedPathValue descriptors with no Dynamic levels.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedTooBig;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNoVersion;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotFound;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotFoundVanished;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotFoundSelected;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedNotEmpty;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryNotProcessedLocalOnly;
    /// <summary>
    /// Processed has only Transferred and Archived beneath it, none of the other reasons listed
    /// under NotProcessed.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessed;
    /// <summary>
    /// This Transferred node adds Event9TransferForks, giving three extra type arguments and three
    /// levels of names below. For example, Transferred takes (Event9Transfer, Event9TransferMode,
    /// Event9TransferForks), Changed takes (Event9TransferMode, Event9TransferForks), ChangedClosed
    /// takes (Event9TransferForks), and ChangedClosedAll takes none. The six categories times three
    /// modes times two fork leaves give 36 leaves.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Transfer, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferred;
    /// <summary>
    /// Each category node here names Event9TransferMode and Event9TransferForks, one argument more
    /// than the matching node under NotProcessed, because each mode below it splits again.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferMode, Event9TransferForks> TransferEntryProcessedTransferredVirtualDirectory;
    /// <summary>
    /// Each mode node (Closed, Component or Open) names only Event9TransferForks and has exactly
    /// two leaves, All and Partial.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredVirtualDirectoryClosed;
    /// <summary>
    /// All and Partial are the deepest leaves in the class. They are plain
    /// ValueLog9EventDescriptor&lt;ProtectedPathValue&gt;, five name levels below TransferEntry.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryClosedAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryClosedPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredVirtualDirectoryComponent;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryComponentAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryComponentPartial;
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9TransferForks> TransferEntryProcessedTransferredVirtualDirectoryOpen;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryOpenAll;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedTransferredVirtualDirectoryOpenPartial;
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
    /// ProcessedArchived repeats the Archived shape: Event9Archive as the single extra type
    /// argument, with plain Deleted, OutOfSelection and FilteredOut leaves.
    /// </summary>
    public static readonly DynamicValueLog9EventDescriptor<ProtectedPathValue, Event9Archive> TransferEntryProcessedArchived;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedArchivedDeleted;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedArchivedOutOfSelection;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryProcessedArchivedFilteredOut;
    /// <summary>
    /// PostProcess has one child, NoArchive. Both name ProtectedPathValue.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryPostProcess;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryPostProcessNoArchive;
    /// <summary>
    /// Retention has one child, Error. Both name ProtectedPathValue, and Error is the last
    /// descriptor in the TransferEntry branch.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryRetention;
    public static readonly ValueLog9EventDescriptor<ProtectedPathValue> TransferEntryRetentionError;
    /// <summary>
    /// Service is an all-Void branch: Start, Keepalive (Idle, Backup, Restore) and Stop. Stop
    /// splits into Service and Computer, and Computer splits again into Shutdown and Hibernate.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Service;
    public static readonly VoidLog9EventDescriptor ServiceStart;
    /// <summary>
    /// Keepalive has the children Idle, Backup and Restore, and none of them names a value type.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceKeepalive;
    public static readonly VoidLog9EventDescriptor ServiceKeepaliveIdle;
    public static readonly VoidLog9EventDescriptor ServiceKeepaliveBackup;
    public static readonly VoidLog9EventDescriptor ServiceKeepaliveRestore;
    /// <summary>
    /// Stop has the children Service and Computer, and Computer's children are Shutdown and
    /// Hibernate. This is the only three-level path under Service.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServiceStop;
    public static readonly VoidLog9EventDescriptor ServiceStopService;
    public static readonly VoidLog9EventDescriptor ServiceStopComputer;
    public static readonly VoidLog9EventDescriptor ServiceStopComputerShutdown;
    public static readonly VoidLog9EventDescriptor ServiceStopComputerHibernate;
    /// <summary>
    /// ReverseProxy is a top-level Void descriptor, and no other field's name extends it.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ReverseProxy;
    /// <summary>
    /// Quota is Void, while Allowed, Measured and Measured's children Full, Backup and Purge all
    /// name SizeValue.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Quota;
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaAllowed;
    /// <summary>
    /// Measured names SizeValue just as its children do, so a parent and its leaves share one value
    /// type here, as with SelectionSets.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaMeasured;
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaMeasuredFull;
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaMeasuredBackup;
    public static readonly ValueLog9EventDescriptor<SizeValue> QuotaMeasuredPurge;
    /// <summary>
    /// Administration is an all-Void branch: Configuration leads to Agent, which splits into Local
    /// and Server, and Strategy splits into Definition and Assignment.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Administration;
    public static readonly VoidLog9EventDescriptor AdministrationConfiguration;
    public static readonly VoidLog9EventDescriptor AdministrationConfigurationAgent;
    public static readonly VoidLog9EventDescriptor AdministrationConfigurationAgentLocal;
    public static readonly VoidLog9EventDescriptor AdministrationConfigurationAgentServer;
    public static readonly VoidLog9EventDescriptor AdministrationStrategy;
    public static readonly VoidLog9EventDescriptor AdministrationStrategyDefinition;
    public static readonly VoidLog9EventDescriptor AdministrationStrategyAssignment;
    /// <summary>
    /// System has a single Void child, Status.
    /// </summary>
    public static readonly VoidLog9EventDescriptor System;
    public static readonly VoidLog9EventDescriptor SystemStatus;
    /// <summary>
    /// Setup is Void, and its only child, Update, is the only descriptor naming VersionValue.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Setup;
    public static readonly ValueLog9EventDescriptor<VersionValue> SetupUpdate;
    /// <summary>
    /// Server groups Generic, LegacyStorage, Supervision and Service, which continue down to the
    /// last descriptor field in the class.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Server;
    public static readonly VoidLog9EventDescriptor ServerGeneric;
    /// <summary>
    /// LegacyStorage leads to Accounts, whose Allowed and Measured children name SizeValue, the
    /// same pair of names used under Quota.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerLegacyStorage;
    public static readonly VoidLog9EventDescriptor ServerLegacyStorageAccounts;
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerLegacyStorageAccountsAllowed;
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerLegacyStorageAccountsMeasured;
    /// <summary>
    /// Supervision splits into Storage (System and Accounts), Load (Cpu) and Prilanix.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervision;
    public static readonly VoidLog9EventDescriptor ServerSupervisionStorage;
    /// <summary>
    /// Storage System names SizeValue for Allowed and Measured and DecimalValue for
    /// PercentMeasured. It has no PercentFull events, which are found only under Accounts.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervisionStorageSystem;
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerSupervisionStorageSystemAllowed;
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerSupervisionStorageSystemMeasured;
    /// <summary>
    /// PercentMeasured names DecimalValue rather than SizeValue, so it cannot share a descriptor
    /// type with the Allowed and Measured lines just above it.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<DecimalValue> ServerSupervisionStorageSystemPercentMeasured;
    public static readonly VoidLog9EventDescriptor ServerSupervisionStorageAccounts;
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerSupervisionStorageAccountsAllowed;
    public static readonly ValueLog9EventDescriptor<SizeValue> ServerSupervisionStorageAccountsMeasured;
    public static readonly ValueLog9EventDescriptor<DecimalValue> ServerSupervisionStorageAccountsPercentMeasured;
    /// <summary>
    /// 90PercentFull and 100PercentFull name DateTimeValue and extend Accounts with names that
    /// begin with a digit. They are the only DateTimeValue descriptors outside
    /// TransferAssessmentNextSchedule.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<DateTimeValue> ServerSupervisionStorageAccounts90PercentFull;
    public static readonly ValueLog9EventDescriptor<DateTimeValue> ServerSupervisionStorageAccounts100PercentFull;
    /// <summary>
    /// Load is Void, and its single child Cpu names DecimalValue, the same value type as the two
    /// PercentMeasured descriptors.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervisionLoad;
    public static readonly ValueLog9EventDescriptor<DecimalValue> ServerSupervisionLoadCpu;
    /// <summary>
    /// Prilanix has a DurationValue ping and a BoolValue availability.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerSupervisionPrilanix;
    /// <summary>
    /// DurationValue here and BoolValue on the next line are not used by any other descriptor in
    /// this class.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<DurationValue> ServerSupervisionPrilanixPing;
    public static readonly ValueLog9EventDescriptor<BoolValue> ServerSupervisionPrilanixAvailability;
    /// <summary>
    /// ServerService is Void, and its only child, Start, is the only descriptor whose value type is
    /// an array: LiteralValuesArray&lt;HostValue&gt;.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ServerService;
    public static readonly ValueLog9EventDescriptor<LiteralValuesArray<HostValue>> ServerServiceStart;
    /// <summary>
    /// This is the only field that is neither public nor readonly, so code inside this class can
    /// reassign it. As a static field of array type, it holds null until something assigns it.
    /// </summary>
    private static Log9Event[] events;
  }
}
