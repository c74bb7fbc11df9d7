using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Scheduler;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// A configured set of weekly backup slots.
/// </summary>
public class ConfigurationSchedule
{
    public ConfigurationSchedule(IEnumerable<BackupSchedule> schedules)
    {
        Schedules = (schedules ?? []).ToList();
    }

    /// <summary>
    /// Gets the backup slots.
    /// </summary>
    public IReadOnlyList<BackupSchedule> Schedules { get; }
}
