using System.Collections.Generic;
using GalrozaOne.Core.Configuration;

namespace GalrozaOne.Core.Scheduler
{
    /// <summary>
    /// Holds the list of configured schedules. The setter can replace the whole list.
    /// </summary>
    public interface IBackupScheduleConfiguration
    {
        /// <summary>
        /// Gets the schedules.
        /// </summary>
        /// <value>
        /// The schedules.
        /// </value>
        IList<ConfigurationSchedule> Schedules { get; set; }
    }
}
