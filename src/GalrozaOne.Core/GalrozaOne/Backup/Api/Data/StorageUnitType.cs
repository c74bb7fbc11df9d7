using System.ComponentModel;

namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Storage unit type.
    /// It's not possible to create bitmask flags from these.
    /// Everything is described below, but putting flags may cause erratic behaviours in UI.
    /// </summary>
    public enum StorageUnitType {
        /// <summary>
        /// Unavailable target, should not be displayed.
        /// </summary>
        [Description("Target is unavailable")]
        Unavailable = 0,

        /// <summary>
        /// Any target (online server is one).
        /// </summary>
        [Description("Available backup target")]
        AvailableTarget = 1,

        /// <summary>
        /// Account server extraction.
        /// </summary>
        [Description("Account server extraction")]
        ExtractionData = 2,

        /// <summary>
        /// Full backup data (from first backup on physical disk).
        /// </summary>
        [Description("Full backup data (from first backup on physical disk)")]
        FullBackupData = 3,

        /// <summary>
        /// Simple backup data (local copy).
        /// </summary>
        [Description("Simple backup data (local copy)")]
        BackupData = 4,

        /// <summary>
        /// Local replication (simple copy).
        /// </summary>
        [Description("Local replication (simple copy)")]
        LocalReplication = 5,
    }
}
