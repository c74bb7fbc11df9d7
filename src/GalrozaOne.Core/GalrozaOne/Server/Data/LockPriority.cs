namespace GalrozaOne.Server.Data;

/// <summary>
/// Defines the priority of different operations
/// </summary>
public enum LockPriority
{
    /// <summary>
    /// The mask, no value
    /// </summary>
    Mask = 0x0f0000,

    /// <summary>
    /// Certificate operation do not take the lock
    /// </summary>
    NoLock = 0,

    /// <summary>
    /// Maintenance operations, such as cleaning up, synchronizing
    /// </summary>
    Maintenance = 0x010000,

    /// <summary>
    /// Session operations, such as backup/restore
    /// </summary>
    Session = 0x020000,
}
