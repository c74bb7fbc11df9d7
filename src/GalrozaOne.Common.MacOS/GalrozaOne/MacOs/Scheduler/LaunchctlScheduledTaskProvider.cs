using GalrozaOne.MacOs.Plist;
using GalrozaOne.Scheduler;
using GalrozaOne.Time;
using GalrozaOne.Unix.Scheduler;
using GalrozaOne.Unix.Scheduler.Crontab;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Diagnostic.Arguments;

namespace GalrozaOne.MacOs.Scheduler
{
    /// <summary>
    /// Scheduled tasks in plist
    /// </summary>
    public class LaunchctlScheduledTaskProvider : ILocalScheduledTaskProvider
    {
        private PlistProvider plistProvider;
        /// <summary>
        /// Created on first access and then reused, so every operation on one instance works
        /// against the same plist store.
        /// </summary>
        private PlistProvider PlistProvider => plistProvider ?? (plistProvider = LoadPlistService());

        /// <summary>
        /// Gets a value indicating whether this instance can limit tasks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can limit tasks; otherwise, <c>false</c>.
        /// </value>
        public bool CanLimitTasks { get { return false; } }

        /// <summary>
        /// Get if StartWhenAvailable is available
        /// </summary>
        /// <value>The can start when available.</value>
        public bool CanStartWhenAvailable { get { return false; } }

        /// <summary>
        /// Gets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority => 100;

        /// <summary>
        /// Loads this instance (it's supposed to have been installed)
        /// </summary>
        /// <returns><c>true</c> if scheduler is to be considered set</returns>
        public bool Load()
        {
            return true;
        }

        /// <summary>
        /// Gets data access service.
        /// Can be overridden to provide e.g. a <code>LaunchAgents</code> if such exists.
        /// </summary>
        /// <returns></returns>
        protected virtual PlistProvider LoadPlistService()
        {
            return PlistProvider.CreateLaunchDaemonsPlistProvider();
        }

        /// <summary>
        /// Gets the tasks.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ScheduledTask> ILocalScheduledTaskProvider.GetTasks()
        {
            return GetTasks();
        }

        private IEnumerable<WeeklyScheduledTask> GetTasks()
        {
            // Each plist file can hold several start hours; one weekly task is produced per hour,
            // so a file with three hours yields three tasks.
            return PlistProvider.GetPlists().SelectMany(s => s.Schedules.Select(h => new WeeklyScheduledTask(s, h)));
        }

        /// <summary>
        /// Creates the specified scheduled tasks.
        /// </summary>
        /// <param name="optionalDisplayName">A friendly, display name for the task group.</param>
        /// <param name="optionalAuthor">The author of the task.</param>
        /// <param name="optionalComment">The comments for the task.</param>
        /// <param name="getLogFileName">Name of the file that records each execution of the task (output).</param>
        /// <param name="scheduledTasks">The scheduled tasks.</param>
        public void Create(string optionalDisplayName, string optionalAuthor, string optionalComment,
            Func<CrontabScheduledTask, string> getLogFileName, params ScheduledTask[] scheduledTasks)
        {
            // Existing files are keyed by program path and arguments, so a new schedule for the
            // same command joins an existing file instead of creating another one.
            var plistsByCommand = PlistProvider.GetPlists().GroupBy(s => (s.ApplicationPath, s.Arguments)).ToDictionary(g => g.Key, g => g.ToList());
            var updatedPlists = new HashSet<PlistFile>();
            foreach (var scheduledTask in scheduledTasks)
            {
                // When no file exists for the command, a new one is created and remembered in the
                // lookup, so later tasks for the same command in this call go into that same file.
                var plists = plistsByCommand.TryGetOrAddNew((scheduledTask.ApplicationPath, (CommandLineArguments)scheduledTask.Parameters), () => new List<PlistFile> { CreatePlistFile(scheduledTask, optionalDisplayName) });
                // A start hour already present in any file for the command is skipped, so
                // repeating a create does not duplicate schedules.
                if (plists.Any(p => p.Schedules.Contains(scheduledTask.StartHourOfWeek)))
                    continue;
                // New hours always go into the first file of the group; any other files for the
                // same command stay unchanged.
                var firstPlist = plists[0];
                firstPlist.Schedules.Add(scheduledTask.StartHourOfWeek);
                updatedPlists.Add(firstPlist);
            }
            // Only files that gained an hour are written; a newly created file that received no
            // hour is never saved.
            Save(updatedPlists);
        }

        /// <summary>
        /// Deletes the specified scheduled tasks.
        /// </summary>
        /// <param name="scheduledTasks">The scheduled tasks.</param>
        /// <returns></returns>
        public bool Delete(params ScheduledTask[] scheduledTasks)
        {
            // Tasks are grouped by their scheduled-task equality, and each group maps to the
            // distinct files it was read from, so one request can remove an hour from several
            // files.
            var tasks = GetTasks().GroupBy(t => (ScheduledTask)t).ToDictionary(t => t.Key, t => t.Select(h => h.GetPlistFile()).Distinct().ToList());
            var updatedPlists = new HashSet<PlistFile>();
            foreach (var scheduledTask in scheduledTasks)
            {
                var plists = tasks.TryGetOrDefault(scheduledTask);
                if (plists == null)
                    continue;
                foreach (var plist in plists)
                {
                    // Removing an hour a file does not hold leaves it unchanged, but the file is
                    // still rewritten.
                    plist.Schedules.Remove(scheduledTask.StartHourOfWeek);
                    updatedPlists.Add(plist);
                }
            }
            Save(updatedPlists);
            // True when at least one matching task was found, even if no hour was actually
            // removed.
            return updatedPlists.Count > 0;
        }

        private void Save(HashSet<PlistFile> plistFiles)
        {
            foreach (var plistFile in plistFiles)
            {
                // A file left with no start hours is deleted rather than saved, so empty schedules
                // never stay on disk.
                if (plistFile.Schedules.Count == 0)
                {
                    PlistProvider.Delete(plistFile);
                    continue;
                }
                PlistProvider.Save(plistFile);
            }
        }

        private PlistFile CreatePlistFile(ScheduledTask scheduledTask, string friendlyDisplayName)
        {
            var plistFile = PlistProvider.CreatePlist(friendlyDisplayName);
            plistFile.ApplicationPath = scheduledTask.ApplicationPath;
            plistFile.Arguments = (CommandLineArguments)scheduledTask.Parameters;
            return plistFile;
        }

        /// <summary>
        /// Gets the next schedule of a task with this name, trying to match the expected schedule
        /// </summary>
        /// <param name="scheduledTask">The scheduled task.</param>
        /// <param name="from">The expected start.</param>
        /// <returns><see cref="DateTime" /></returns>
        public DateTime? GetNextSchedule(ScheduledTask scheduledTask, DateTime? from)
        {
            return scheduledTask.GetNextSchedule(from);
        }

        /// <summary>
        /// Owns the specified scheduled task.
        /// </summary>
        /// <param name="scheduledTask">The scheduled task.</param>
        /// <returns></returns>
        public bool Owns(ScheduledTask scheduledTask)
        {
            // Only weekly tasks come from this provider, so ownership is decided by type alone.
            return scheduledTask is WeeklyScheduledTask;
        }
    }
}
