using System;
using GalrozaOne.Core.Data;

namespace GalrozaOne.Core
{
    /// <summary>
    /// Command interface for starting backups; every StartBackup parameter is optional so callers
    /// pass only what differs from defaults.
    /// </summary>
    public interface ICommandCore
    {
        /// <summary>
        /// Starts a backup for selected selection sets
        /// </summary>
        /// <param name="selectionSets">Selection sets; default (null) is for all selection sets of all corresponding copy sources</param>
        /// <param name="bandwidth">Select a bandwidth other than the default</param>
        /// <param name="duration">Select a duration different from default</param>
        /// <param name="localReplicationVolume">Local copy volume label (alternatively, local copy path)</param>
        /// <param name="localReplicationPath">Local copy path (alternatively, local copy volume label)</param>
        /// <param name="targets">The targets.</param>
        /// <param name="randomDelay">The random delay, in seconds</param>
        /// <param name="unmountVolume">if set to <c>true</c> [unmount volume].</param>
        /// <param name="relockVolume">if set to <c>true</c> [relock volume].</param>
        /// <param name="localCopyPath">The local copy path or glob pattern.</param>
        void StartBackup(string[] selectionSets = null, int? bandwidth = null, TimeSpan? duration = null, string localReplicationVolume = null, string localReplicationPath = null, BackupTargets? targets = null, int? randomDelay = null, bool unmountVolume = false, bool relockVolume = false, string localCopyPath = null);
    }
}
