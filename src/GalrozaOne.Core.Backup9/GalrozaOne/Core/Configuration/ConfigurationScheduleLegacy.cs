using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Scheduler;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// A configured set of weekly slots in the older form of the configuration ("Configuration.Schedule"), which the update
/// schedules keep.
/// </summary>
public class ConfigurationScheduleLegacy
{
    public ConfigurationScheduleLegacy(IEnumerable<BackupSchedule> schedules)
    {
        Schedules = (schedules ?? []).ToList();
    }

    /// <summary>
    /// Gets the slots.
    /// </summary>
    public IReadOnlyList<BackupSchedule> Schedules { get; }
}
