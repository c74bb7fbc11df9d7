namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Session status.
/// </summary>
public enum TransferSessionStatus {
    /// <summary>
    /// The new.
    /// </summary>
    New,

    /// <summary>
    /// The initialize.
    /// </summary>
    Initialize,

    /// <summary>
    /// Wait for start.
    /// </summary>
    WaitStart = Initialize,

    /// <summary>
    /// The get status.
    /// </summary>
    GetStatus,

    /// <summary>
    /// The get topology.
    /// </summary>
    GetTopology,

    /// <summary>
    /// Write start.
    /// </summary>
    WriteStart,

    /// <summary>
    /// The wait lock.
    /// </summary>
    WaitLock,

    /// <summary>
    /// Run scripts.
    /// </summary>
    RunScripts,

    /// <summary>
    /// The volume snapshot.
    /// </summary>
    VolumeSnapshot,

    /// <summary>
    /// The transfer.
    /// </summary>
    Transfer,

    /// <summary>
    /// The backup.
    /// </summary>
    Backup,

    /// <summary>
    /// The restore.
    /// </summary>
    Restore,

    /// <summary>
    /// The end.
    /// </summary>
    End,

    /// <summary>
    /// The schedule timeout.
    /// </summary>
    ScheduleTimeout,

    /// <summary>
    /// The user interrupted.
    /// </summary>
    UserInterrupted,
}
