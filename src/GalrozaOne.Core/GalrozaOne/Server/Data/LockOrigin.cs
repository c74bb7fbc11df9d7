namespace GalrozaOne.Server.Data;

public enum LockOrigin
{
    /// <summary>
    /// Each origin carries its priority in the bits of LockPriority.Mask; masking the value
    /// recovers Maintenance or Session.
    /// </summary>
    Cleanup = (int)LockPriority.Maintenance | 1,
    Purge = (int)LockPriority.Maintenance | 2,
    Synchronization = (int)LockPriority.Maintenance | 3,

    /// <summary>
    /// Session numbers start at 101 so they stay distinct from maintenance numbers even with the
    /// priority bits removed.
    /// </summary>
    Backup = (int)LockPriority.Session | 101,
    Restore = (int)LockPriority.Session | 102,
    Extraction = (int)LockPriority.Session | 103,
    Integration = (int)LockPriority.Session | 104,
}
