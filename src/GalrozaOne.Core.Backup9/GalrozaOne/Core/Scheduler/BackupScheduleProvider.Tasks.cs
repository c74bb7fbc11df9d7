using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Scheduler;

namespace GalrozaOne.Core.Scheduler;

public partial class BackupScheduleProvider
{
    /// <summary>
    /// Enumerates the scheduled tasks that run a backup: those whose program is one of the scheduler paths, with the
    /// backup settings read back from their command line, and the scheduler path that runs them.
    /// </summary>
    private IEnumerable<(ScheduledTask Task, BackupScheduleCommandParameters CommandParameters, string SchedulerPath)> EnumerateScheduledTasks()
    {
        var schedulerPaths = SchedulerPaths;
        foreach (var task in ReadScheduledTasks())
        {
            var schedulerPath = schedulerPaths.FirstOrDefault(p => string.Equals(p, task.ApplicationPath, StringComparison.OrdinalIgnoreCase));
            if (schedulerPath == null)
                continue;
            yield return (task, BackupScheduleCommandParameters.Parse(task.Parameters), schedulerPath);
        }
    }
}
