namespace GalrozaOne.Server.Data;

public enum LockOrigin
{
    /// <summary>
    /// Each origin carries its priority in the bits of LockPriority.Mask; masking the value
    /// recovers Maintenance or Session.
    /// </summary>
    Cleanup = LockPriority.Maintenance | 1,
    Purge = LockPriority.Maintenance | 2,
    Synchronization = LockPriority.Maintenance | 3,

    /// <summary>
    /// Session numbers start at 101 so they stay distinct from maintenance numbers even with the
    /// priority bits removed.
    /// </summary>
    Backup = LockPriority.Session | 101,
    Restore = LockPriority.Session | 102,
    Extraction = LockPriority.Session | 103,
    Integration = LockPriority.Session | 104,
}
