using System;
using GalrozaOne.Backup.Api.Data;

namespace GalrozaOne.Backup.Api {
    /// <summary>
    /// A bit more specific "core" commands with defaulted parameters.
    /// This is especially used by legacy management to implement <see cref="ICoreApi9"/>
    /// </summary>
    public interface ICommandCore {
        /// <summary>
        /// Starts a backup.
        /// </summary>
        /// <param name="selectionSets">The selection sets.</param>
        /// <param name="bandwidth">The bandwidth (kB/s).</param>
        /// <param name="duration">The backup duration.</param>
        /// <param name="localReplicationVolume">The local replication volume.</param>
        /// <param name="localReplicationPath">The local replication path.</param>
        /// <param name="targets">The targets.</param>
        /// <param name="randomDelay">Optional random delay in second (only if duration is given)</param>
        /// <param name="unmountVolume">Unmounts the volume at the end of backup</param>
        /// <param name="relockVolume">Locks the encrypted volume at the end of backup</param>
        /// <param name="localCopyPath">Local copy path</param>
        void StartBackup(string[] selectionSets = null, int? bandwidth = null, TimeSpan? duration = null,
            string localReplicationVolume = null, string localReplicationPath = null,
            BackupTargetsLegacy? targets = null, int? randomDelay = null, bool unmountVolume = false, bool relockVolume = false, string localCopyPath = null);
    }
}
