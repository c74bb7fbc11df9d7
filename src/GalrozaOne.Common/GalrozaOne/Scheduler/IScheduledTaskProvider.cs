using System;
using System.Collections.Generic;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.Scheduler;

/// <summary>
/// Provides scheduled task functionatilty
/// </summary>
[PlatformImplementation]
public interface IScheduledTaskProvider
{
    /// <summary>
    /// Gets a value indicating whether tasks can be limit by AU
    /// </summary>
    bool CanLimitTasks { get; }

    /// <summary>
    /// Gets a value indicating whether tasks can be started when available or postpone later;
    /// if <c>false</c> the task will start when restarted next
    /// </summary>
    bool CanStartWhenAvailable { get; }

    /// <summary>
    ///     Enumerates the tasks
    /// </summary>
    /// <returns>All scheduled tasks</returns>
    IEnumerable<ScheduledTask> GetTasks();

    /// <summary>
    /// Create the specified tasks
    /// </summary>
    /// <param name="optionalDisplayName">Optional display name</param>
    /// <param name="optionalAuthor">Optional author</param>
    /// <param name="optionalComment">Optional comment</param>
    /// <param name="scheduledTasks">The scheduled tasks.</param>
    void Create(string? optionalDisplayName, string? optionalAuthor, string? optionalComment, params ScheduledTask[] scheduledTasks);

    /// <summary>
    /// Delete the specified tasks
    /// </summary>
    /// <param name="scheduledTasks">The scheduled tasks.</param>
    /// <returns><c>true</c> if at least one was deleted</returns>
    bool Delete(params ScheduledTask[] scheduledTasks);

    /// <summary>
    /// Gets the next schedule for a given task
    /// </summary>
    /// <param name="scheduledTask">The scheduled task.</param>
    /// <param name="from">From.</param>
    /// <returns></returns>
    DateTime? GetNextSchedule(ScheduledTask scheduledTask, DateTime? from);
}
