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
    ConsoleRestore
}
