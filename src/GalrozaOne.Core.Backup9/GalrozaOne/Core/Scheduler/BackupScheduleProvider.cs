using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.CommandLine;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Information;
using GalrozaOne.Information;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly;
using GalrozaOne.Scheduler;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Core.Scheduler;

/// <summary>
/// Backup schedule, from persistent provider
/// </summary>
/// <seealso cref="IBackupScheduleProvider" />
public partial class BackupScheduleProvider : IBackupScheduleProvider
{
    private IScheduledTaskProvider _scheduledTaskProvider;
    protected IScheduledTaskProvider ScheduledTaskProvider => _scheduledTaskProvider;

    [InjectDependency]
    private void InjectScheduleTaskProvider(IScheduledTaskProvider provider) => _scheduledTaskProvider = provider;

    private ISetupInformationProvider _setupInformationProvider;
    protected ISetupInformationProvider SetupInformationProvider => _setupInformationProvider;

    [InjectDependency]
    private void InjectSetupInformationProvider(ISetupInformationProvider provider) => _setupInformationProvider = provider;

    private BrandingConfiguration _brandingConfiguration;
    protected BrandingConfiguration BrandingConfiguration => _brandingConfiguration;

    [InjectDependency]
    private void InjectBrandingConfiguration(BrandingConfiguration brandingConfiguration) => _brandingConfiguration = brandingConfiguration;

    /// <inheritdoc />
    public string[] SchedulerPaths
    {
        // Read once and cached. Assigning a value replaces the cache, and assigning null makes the
        // next read query the setup information again.
        get => _schedulerPaths ??= ReadSchedulerPaths();
        set => _schedulerPaths = value;
    }

    private string[] ReadSchedulerPaths() => SetupInformationProvider.GetSetupInformation().GetSchedulerPaths(true).ToArray();
    private string[] _schedulerPaths;

    private string[] GetRestoreSchedulerPaths() => _restoreSchedulerPaths ??= ReadRestoreSchedulerPaths();
    private string[] ReadRestoreSchedulerPaths() => SetupInformationProvider.GetSetupInformation().GetSchedulerPaths(false).ToArray();
    private string[] _restoreSchedulerPaths;

    /// <inheritdoc />
    IEnumerable<BackupSchedule> IBackupScheduleProvider.EnumerateSchedules() => EnumerateSchedules();

    /// <summary>
    /// Enumerates the schedules.
    /// </summary>
    /// <returns>the backup schedules</returns>
    private IEnumerable<BackupSchedule> EnumerateSchedules()
    {
        // The third element of each enumerated tuple is not needed to build a schedule, so it is
        // discarded.
        foreach (var (task, commandParameters, _) in EnumerateScheduledTasks())
        {
            yield return ToBackupSchedule(task, commandParameters);
        }
    }

    /// <summary>
    /// Converts a task to a backup schedule.
    /// </summary>
    /// <param name="task">The task.</param>
    /// <param name="commandParameters">The command parameters.</param>
    /// <returns>the backup schedule matching task</returns>
    private static BackupSchedule ToBackupSchedule(ScheduledTask task, BackupScheduleCommandParameters commandParameters)
    {
        // Duration falls back from the task to the command line, then to 8 hours. Targets default
        // to Local and the random delay to 15 minutes, so a task written without these values
        // reads back with them filled in.
        return new BackupSchedule(
            task.DayOfWeek,
            task.StartHourOfDay.TotalHours,
            task.Duration ?? commandParameters.Duration ?? 8.h(),
            commandParameters.SelectionSets,
            commandParameters.Bandwidth,
            commandParameters.LocalReplicationVolume,
            commandParameters.LocalReplicationPath,
            commandParameters.Targets ?? BackupTargetsLegacy.LocalCopyAndOnline,
            commandParameters.RandomDelayMn ?? 15,
            commandParameters.UnmountVolume,
            commandParameters.RelockVolume);
    }

    /// <inheritdoc />
    void IBackupScheduleProvider.Set(IList<BackupSchedule> backupSchedules, bool ignoreSimilar)
    {
        // if we have NO scheduled tasks, then we have no path to scheduler, and can't work, bye
        if (SchedulerPaths.Length == 0)
            return;

        // The current tasks are captured once, before the loop. A retry deletes the tasks read
        // back by the previous attempt.
        var scheduledTasks = EnumerateScheduledTasks().ToArray();

        // With ignoreSimilar set, the tasks are rewritten even when they already match the wanted
        // schedules.
        if (!ignoreSimilar)
        {
            if (SchedulesAreEqual(scheduledTasks.Select(ts => ToBackupSchedule(ts.Item1, ts.Item2)).ToArray(), backupSchedules))
                return;
        }

        // Up to 3 attempts with a 0.5 s pause between steps. If every attempt fails, the method
        // returns without throwing, leaving whatever the scheduler holds.
        const int maxAttempts = 3;
        var delay = 0.5.s();
        for (var attempt = 0; attempt < maxAttempts; attempt++)
        {
            ScheduledTaskProvider.Delete(scheduledTasks.Select(x => x.Item1).ToArray());
            Fiber.Sleep(delay);
            var remainingTasks = EnumerateScheduledTasks().ToArray();
            // Creating tasks is only attempted once none remain. Otherwise old and new tasks would
            // sit side by side.
            if (remainingTasks.Length > 0)
            {
                Log9.WriteError("Can not delete existing tasks");
                continue;
            }

            // wait while updating again...
            Fiber.Sleep(delay);

            // now, define tasks based on specified schedules
            var newSchedulerTasks = CreateScheduledTasks(backupSchedules).ToArray();

            // OK, write them
            WriteScheduledTasks(newSchedulerTasks);

            // then wait again, 0.5s 
            Fiber.Sleep(delay);

            // now let's see how it worked!
            var newBackupSchedules = EnumerateScheduledTasks().ToArray();
            // The result is verified by reading the tasks back rather than trusting the write. The
            // loop ends only when they compare equal.
            if (SchedulesAreEqual(newBackupSchedules.Select(ts => ToBackupSchedule(ts.Item1, ts.Item2)).ToArray(), backupSchedules))
                return;

            // try again
            scheduledTasks = newBackupSchedules;
            Fiber.Sleep(delay);
        }
    }

    /// <summary>
    /// Creates the scheduled tasks.
    /// </summary>
    /// <param name="backupSchedules">The backup schedules.</param>
    /// <returns>matching scheduled tasks</returns>
    private IEnumerable<ScheduledTask> CreateScheduledTasks(IEnumerable<BackupSchedule> backupSchedules)
    {
        foreach (var backupSchedule in backupSchedules)
        {
            // When the scheduler itself can stop a task after its duration, no duration is passed
            // to the command. The limit is then enforced once, by the scheduler, while the task
            // still carries the duration.
            var parameters = new
            {
                SelectionSets = backupSchedule.SelectionSets?.ToArray(),
                backupSchedule.Bandwidth,
                Duration = ScheduledTaskProvider.CanLimitTasks ? (TimeSpan?)null : backupSchedule.Duration,
                LocalReplicationVolume = backupSchedule.LocalReplicationVolume,
                LocalReplicationPath = backupSchedule.LocalReplicationPath?.ToPlatformOrUri(),
                backupSchedule.Targets,
                backupSchedule.RandomDelayMn,
                backupSchedule.UnmountVolume,
                backupSchedule.RelockVolume,
                Asynchronous = (string)null
            };
            // The StartBackup call expression is turned into the command-line text the scheduled
            // task will run.
            var command = LiteralParameters.GetString((ICommandCore c) => c.StartBackup(
                parameters.SelectionSets, parameters.Bandwidth, parameters.Duration,
                parameters.LocalReplicationVolume, parameters.LocalReplicationPath, parameters.Targets, parameters.RandomDelayMn, parameters.UnmountVolume, parameters.RelockVolume, parameters.Asynchronous));
            // Set has already returned when there are no scheduler paths, so index 0 exists here.
            // All tasks are created under the first path.
            yield return new ScheduledTask(SchedulerPaths[0], command,
                backupSchedule.HourOfWeek.DayOfWeek, backupSchedule.HourOfWeek.HourOfDay, backupSchedule.Duration, true);
        }
    }

    /// <summary>
    /// Writes the scheduled tasks.
    /// </summary>
    /// <param name="scheduledTasks">The scheduled task.</param>
    private void WriteScheduledTasks(ScheduledTask[] scheduledTasks)
    {
        // Every task is written with the brand name as task name prefix and author.
        ScheduledTaskProvider.Create($"{BrandingConfiguration.BrandName} backup", BrandingConfiguration.BrandName, "Scheduled backup", scheduledTasks);
    }

    /// <summary>
    /// Reads the scheduled tasks.
    /// </summary>
    /// <returns>scheduled tasks</returns>
    private IEnumerable<ScheduledTask> ReadScheduledTasks()
    {
        IEnumerable<ScheduledTask> schedulerTasks;
        try
        {
            // Any failure while reading is treated as "no tasks". Callers then see an empty
            // schedule list instead of an exception.
            schedulerTasks = ScheduledTaskProvider.GetTasks().Read();
        }
        catch
        {
            schedulerTasks = Array.Empty<ScheduledTask>();
        }
        return schedulerTasks;
    }

    /// <summary>
    /// Determines whether schedule lists are equal lists.
    /// <para>Since <see cref="BackupSchedule"/> are not fully comparable
    /// (e.g. because of <see cref="BackupSchedule.SelectionSets"/>),
    /// use this method instead of <code>old.SequenceEqual(new)</code></para>
    /// </summary>
    /// <param name="oldSchedules">The old schedule.</param>
    /// <param name="newSchedules">The new schedule.</param>
    /// <returns>true if both lists hold the same schedules</returns>
    private static bool SchedulesAreEqual(IList<BackupSchedule> oldSchedules, IList<BackupSchedule> newSchedules)
    {
        // The count check plus containment in both directions makes order irrelevant. Duplicates
        // are not matched one to one, so two lists of the same length that hold the same distinct
        // schedules in different multiplicities still compare equal.
        if (oldSchedules.Count != newSchedules.Count)
            return false;

        if (!oldSchedules.All(s => newSchedules.Any(s.Equals)))
            return false;

        if (!newSchedules.All(s => oldSchedules.Any(s.Equals)))
            return false;

        return true;
    }

    /// <inheritdoc />
    DateTime? IBackupScheduleProvider.GetNextSchedule(out BackupSchedule schedule, DateTime? anchor)
    {
        DateTime? resultDateTimeOffset = null;
        schedule = null;
        foreach (var (scheduledTask, commandParameters, _) in EnumerateScheduledTasks())
        {
            // The task's own scheduler decides the next run from the anchor. A null means it gave
            // no answer.
            var taskNextDateTimeOffset = ScheduledTaskProvider.GetNextSchedule(scheduledTask, anchor);
            // The scheduler doesn't always tell the answer
            if (resultDateTimeOffset.HasValue && (!taskNextDateTimeOffset.HasValue || taskNextDateTimeOffset.Value >= resultDateTimeOffset.Value))
                continue;
            schedule = ToBackupSchedule(scheduledTask, commandParameters);
            // Ties keep the first task found, because only strictly earlier times replace the
            // result.
            resultDateTimeOffset = taskNextDateTimeOffset;
        }
        return resultDateTimeOffset;
    }
}
