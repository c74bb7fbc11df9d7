using System.ComponentModel;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Target of backup
/// </summary>
public enum BackupTargets
{
    /// <summary>
    /// Performs backup on disk, for server integration (aka 'first-disk-backup')
    /// </summary>
    [Description("Performs backup on disk, for server integration (aka 'first-disk-backup')")]
    FirstDiskBackup = 0,
    /// <summary>
    /// Online backup only
    /// </summary>
    [Description("Online backup only")]
    Online = 1,
    /// <summary>
    /// Local replication only
    /// </summary>
    LocalReplication = 2,
    /// <summary>
    /// Local replication, then online
    /// </summary>
    LocalReplicationAndOnline = 3,
    /// <summary>
    /// Local copy, then online
    /// </summary>
    [Description("Local copy, then online")]
    LocalCopyAndOnline = 3,
    /// <summary>
    /// Online, then local replication
    /// </summary>
    OnlineAndLocalReplication = 4,
    /// <summary>
    /// Online, then local copy (as requested, but who uses this?)
    /// </summary>
    [Description("Online, then local copy (as requested, but who uses this?)")]
    OnlineAndLocalCopy = 4,
    /// <summary>
    /// Local copy only (this is bad)
    /// </summary>
    [Description("Local copy only (this is bad)")]
    LocalCopy = LocalReplication,
}
