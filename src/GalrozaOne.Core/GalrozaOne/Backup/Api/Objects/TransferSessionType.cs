namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Keeps track of the session type.
/// </summary>
public enum TransferSessionType {
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown,

    /// <summary>
    /// Backup, launched by Scheduler
    /// </summary>
    ScheduledBackup,

    /// <summary>
    /// Backup, launched manually from Agent
    /// </summary>
    ManualBackup,

    /// <summary>
    /// Continuous data protection
    /// </summary>
    ContinuousDataProtection,

    /// <summary>
    /// Agent restore
    /// </summary>
    AgentRestore,

    /// <summary>
    /// Console restore
    /// </summary>
    ConsoleRestore,

    /// <summary>Backup session of the backup engine (analysis when not a backup)</summary>
    Backup,
    /// <summary>Analysis session, the backup engine's dry run</summary>
    Analysis,
    /// <summary>Maintenance session</summary>
    Maintenance,
    /// <summary>Restore session</summary>
    Restore,
    /// <summary>Other session</summary>
    Other,
    /// <summary>Foreground session, started without a context</summary>
    Foreground
}
