using System;
using System.Collections.Generic;

namespace GalrozaOne.Core.Scheduler
{
    /// <summary>
    /// Provides a schedule from a description
    /// </summary>
    public interface IBackupScheduleProvider
    {
        /// <summary>
        /// Enumerates the schedules, ordered
        /// </summary>
        /// <returns>Schedule enumeration</returns>
        IEnumerable<BackupSchedule> EnumerateSchedules();

        /// <summary>
        /// Resets state
        /// </summary>
        void Set(IList<BackupSchedule> backupSchedules, bool forceWrite = false);

        /// <summary>
        /// Gets the next schedule.
        /// </summary>
        /// <returns>Next schedule time</returns>
        DateTime? GetNextSchedule(out BackupSchedule nextSchedule, DateTime? from = null);
    }
}
