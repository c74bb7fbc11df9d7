/*
 * Lists supervision event kinds with implicit values counted from zero in declaration order, so
 * Entry is 0, Session is 1 and OutdatedBackupAgent is 2; inserting or reordering a member
 * renumbers every member after it.
 */
namespace GalrozaOne.Core.Objects.Supervision;

/// <summary>
/// Supervision event
/// </summary>
public enum SupervisionEventType
{
    Entry,
    Session,

    #region Warnings

    /// <summary>
    /// Each member from here on gets a non-null level from GetDefaultSeverity, while Entry and
    /// Session get null.
    /// </summary>
    OutdatedBackupAgent,

    OSEndOfLife,
    OSEndOfLongTimeSupport,
    OSEndOfSupport,
    OSEndOfExtendedSupport,
    OSExtendedSupport,
    NoDotNetSupport,

    PendingUpgrades,
    NoRecentUpgrade,

    AccountNotInstalled,

    AccountInstalledOnMultipleHosts,

    InactiveAccountWarning,
    InactiveAccountCritical,

    NoBackupSchedule,
    NoBackupAgentDown,

    NoBackup,
    NoBackupSince7Days,
    NoBackupSince7DaysAgentDown,
    NoBackupEndDate,

    ShutdownDuringBackup,
    NoSessionEnd,

    NoSelection,
    SuspiciousProcessAmount,

    NoEntryProcessed,

    ConnectionErrors,
    OverQuota,
    #endregion
}
