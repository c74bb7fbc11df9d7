using System.Collections.Generic;
using GalrozaOne.Core.Configuration;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// Backup schedule configuration
/// </summary>
public interface IBackupScheduleConfiguration
{
    /// <summary>
    /// Gets or sets the schedules.
    /// </summary>
    /// <value>
    /// The schedules.
    /// </value>
    IList<ConfigurationSchedule> Schedules { get; set; }
}
