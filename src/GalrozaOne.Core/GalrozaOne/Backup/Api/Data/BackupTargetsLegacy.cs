using System.ComponentModel;

namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// The different target kinds
    /// </summary>
    public enum BackupTargetsLegacy {
        /// <summary>
        /// Performs backup on disk, for server integration (aka 'first-disk-backup').
        /// </summary>
        [Description("Performs backup on disk, for server integration (aka 'first-disk-backup')")] FirstDiskBackup = 0b00,

        /// <summary>
        /// Online backup.
        /// </summary>
        [Description("Online backup only")] Online = 0b01,

        /// <summary>
        /// Local replication, as online (and implemented as so).
        /// </summary>
        LocalReplication = 0b10,

        /// <summary>
        /// Local copy.
        /// </summary>
        [Description("Local copy only (this is bad)")] LocalCopy = LocalReplication,

        /// <summary>
        /// Local replication and online.
        /// </summary>
        LocalReplicationAndOnline = 0b11,

        /// <summary>
        /// Local copy (as replication), then online.
        /// </summary>
        [Description("Local copy, then online")] LocalCopyAndOnline = LocalReplicationAndOnline,

        /// <summary>
        /// Online and local replication (as online, and implemented as so).
        /// </summary>
        OnlineAndLocalReplication = 0b100,

        /// <summary>
        /// Online, then local copy (as replication).
        /// </summary>
        [Description("Online, then local copy (as requested, but who uses this?)")] OnlineAndLocalCopy = OnlineAndLocalReplication,
    }
}
