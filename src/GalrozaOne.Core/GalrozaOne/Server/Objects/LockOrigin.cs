namespace GalrozaOne.Server.Objects;

/// <summary>
/// Lock origin
/// </summary>
public enum LockOrigin : int
{
    /// <summary>
    /// Each origin embeds its priority band: masking with LockPriority.Mask recovers the priority,
    /// e.g. Backup is 0x20000 + 101 = 0x20065 and masks to Session.
    /// </summary>
    PreSynchronization = (int)LockPriority.Quiet + 1,
    Cleanup = (int)LockPriority.Maintenance + 1,
    Purge = (int)LockPriority.Maintenance + 2,
    Synchronization = (int)LockPriority.Maintenance + 3,
    /// <summary>
    /// Session origins start at offset 101 while the others start at 1; an offset must stay below
    /// 0x10000 or it would spill into the next band.
    /// </summary>
    Backup = (int)LockPriority.Session + 101,
    Restore = (int)LockPriority.Session + 102,
    Extraction = (int)LockPriority.Session + 103,
    Integration = (int)LockPriority.Session + 104,
    /// <summary>Application support lock of a backup session.</summary>
    ApplicationSupport = (int)LockPriority.Session + 105,
    /// <summary>Client object lock, taken after application support for file-system storage.</summary>
    ClientObject = (int)LockPriority.Session + 106,
    /// <summary>Continuous data protection session lock.</summary>
    ContinuousDataProtection = (int)LockPriority.Session + 107,
}
