namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Storage unit purpose
/// </summary>
public enum TargetUnitPurpose {
    /// <summary>
    /// The unit is a scheduled backup target
    /// </summary>
    ScheduledBackup,

    /// <summary>
    /// The unit is a manual backup target
    /// </summary>
    ManualBackup,

    /// <summary>
    /// The unit is a restore source
    /// </summary>
    Restore,
    None,
    BackupDestination,
    Write,
}
