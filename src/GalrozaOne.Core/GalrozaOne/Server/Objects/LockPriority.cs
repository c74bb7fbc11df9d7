namespace GalrozaOne.Server.Objects;

/// <summary>
/// Defines lock priorities
/// </summary>
public enum LockPriority
{
    /// <summary>
    /// Bit mask for the prioriries
    /// </summary>
    /// <value>
    /// The mask.
    /// </value>
    Mask = 0xF0000,
    /// <summary>
    /// Lowest priority level, for lightweight background processes such as housekeeping, see <see cref="LockOrigin.PreSynchronization"/>
    /// </summary>
    Quiet = 0,
    /// <summary>
    /// Medium priority level, for background maintenance operations such as sanitizing, purging, synchronizing
    /// </summary>
    Maintenance = 0x10000,
    /// <summary>
    /// High priority level, for client-activated operations: applications and API 
    /// </summary>
    Session = 0x20000,
}
