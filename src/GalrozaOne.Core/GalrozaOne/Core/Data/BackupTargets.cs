using System.ComponentModel;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Targets of backup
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
        /// Local copy only (this is bad)
        /// </summary>
        LocalReplication = 2,
        /// <summary>
        /// Local copy only (this is bad)
        /// </summary>
        [Description("Local copy only (this is bad)")]
        LocalCopy = 2,
        /// <summary>
        /// Local copy, then online
        /// </summary>
        LocalReplicationAndOnline = 3,
        /// <summary>
        /// Local backup first, then online backup (as it's more meaningful)
        /// </summary>
        [Description("Local copy, then online")]
        LocalCopyAndOnline = LocalReplicationAndOnline,
        /// <summary>
        /// Online backup then local copy (as requested, but who uses this?)
        /// </summary>
        OnlineAndLocalReplication = 4,
        /// <summary>
        /// Online backup then local copy (as requested, but who uses this?)
        /// </summary>
        [Description("Online, then local copy (as requested, but who uses this?)")]
        OnlineAndLocalCopy = 4,
    }
}
