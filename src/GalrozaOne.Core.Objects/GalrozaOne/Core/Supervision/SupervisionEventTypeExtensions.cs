/*
 * Gives each supervision event kind a default log severity: seventeen kinds map to Warning,
 * NoBackupEndDate alone maps to Error, eight kinds map to Alert, and Entry and Session map to
 * null, meaning no default level. The result can then go through Log9Level's ToPriorityLevel; for
 * example, NoBackupEndDate gives Error, which becomes PriorityLevel.Major.
 */
using System;
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Log;

namespace GalrozaOne.Core.Supervision;

public static class SupervisionEventTypeExtensions
{
    /// <summary>
    /// Each of the 28 declared SupervisionEventType members has its own arm, so the discard arm
    /// only catches values cast from integers outside the enum, such as (SupervisionEventType)99,
    /// and throws ArgumentOutOfRangeException carrying that value; a member added to the enum
    /// without an arm here throws the same way. Check for null before passing the result to
    /// ToPriorityLevel, which takes a non-nullable level.
    /// </summary>
    public static Log9Level? GetDefaultSeverity(this SupervisionEventType type) => type switch
    {
        SupervisionEventType.OutdatedBackupAgent => Log9Level.Warning,
        SupervisionEventType.OSEndOfLife => Log9Level.Warning,
        SupervisionEventType.OSEndOfLongTimeSupport => Log9Level.Warning,
        SupervisionEventType.OSEndOfSupport => Log9Level.Warning,
        SupervisionEventType.OSEndOfExtendedSupport => Log9Level.Warning,
        SupervisionEventType.OSExtendedSupport => Log9Level.Warning,
        SupervisionEventType.NoDotNetSupport => Log9Level.Warning,
        SupervisionEventType.PendingUpgrades => Log9Level.Warning,
        SupervisionEventType.NoRecentUpgrade => Log9Level.Warning,
        SupervisionEventType.AccountNotInstalled => Log9Level.Warning,
        SupervisionEventType.InactiveAccountWarning => Log9Level.Warning,
        SupervisionEventType.NoBackupSchedule => Log9Level.Warning,
        SupervisionEventType.NoSelection => Log9Level.Warning,
        SupervisionEventType.SuspiciousProcessAmount => Log9Level.Warning,
        SupervisionEventType.NoEntryProcessed => Log9Level.Warning,
        SupervisionEventType.ConnectionErrors => Log9Level.Warning,
        SupervisionEventType.OverQuota => Log9Level.Warning,

        SupervisionEventType.NoBackupEndDate => Log9Level.Error,

        SupervisionEventType.AccountInstalledOnMultipleHosts => Log9Level.Alert,
        SupervisionEventType.InactiveAccountCritical => Log9Level.Alert,
        SupervisionEventType.NoBackupAgentDown => Log9Level.Alert,
        SupervisionEventType.NoBackup => Log9Level.Alert,
        SupervisionEventType.NoBackupSince7Days => Log9Level.Alert,
        SupervisionEventType.NoBackupSince7DaysAgentDown => Log9Level.Alert,
        SupervisionEventType.ShutdownDuringBackup => Log9Level.Alert,
        SupervisionEventType.NoSessionEnd => Log9Level.Alert,

        SupervisionEventType.Entry => null,
        SupervisionEventType.Session => null,
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
    };
}
