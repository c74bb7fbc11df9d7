/*
 * Declares what a local scheduled-task provider offers: loading, capability flags, a priority,
 * listing, creating and deleting tasks, next-run lookup and ownership checks.
 */
using GalrozaOne.Scheduler;
using GalrozaOne.Unix.Scheduler.Crontab;

namespace GalrozaOne.Unix.Scheduler
{
    public interface ILocalScheduledTaskProvider
    {
        bool CanLimitTasks { get; }
        bool CanStartWhenAvailable { get; }

        IEnumerable<ScheduledTask> GetTasks();
        /// <summary>
        /// getLogFileName maps a crontab task to its log file name.
        /// </summary>
        void Create(string? optionalDisplayName, string? optionalAuthor, string? optionalComment, Func<CrontabScheduledTask, string> getLogFileName, params ScheduledTask[] scheduledTasks);
        bool Delete(params ScheduledTask[] scheduledTasks);
        DateTime? GetNextSchedule(ScheduledTask scheduledTask, DateTime? from);
        int Priority { get; }

        bool Load();
        bool Owns(ScheduledTask scheduledTask);
    }
}
