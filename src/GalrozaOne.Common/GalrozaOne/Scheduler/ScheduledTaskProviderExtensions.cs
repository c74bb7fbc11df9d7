using System;
using System.Linq;
using System.Reflection;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Diagnostic.Invocation;

namespace GalrozaOne.Scheduler;

/// <summary>
/// Registers a .NET program with the system scheduler.
/// </summary>
public static class ScheduledTaskProviderExtensions
{
    /// <summary>
    /// Creates one task a day of <paramref name="days"/>, running <paramref name="assembly"/> with <paramref name="arguments"/>;
    /// they replace the tasks that ran it before.
    /// </summary>
    public static void Register(this IScheduledTaskProvider scheduledTaskProvider, string? displayName, string? author,
        Assembly assembly, CommandLineArguments? arguments, TimeSpan startHourOfDay, TimeSpan? duration, bool startWhenAvailable,
        params DayOfWeek[] days)
    {
        scheduledTaskProvider.Unregister(assembly);
        var invocation = DotNetProcessInvocation.Create(assembly.Location, arguments);
        var tasks = days.Select(day => new ScheduledTask(invocation.ProcessPath, invocation.ProcessArgumentsLine, day, startHourOfDay,
            duration, startWhenAvailable)).ToArray();
        scheduledTaskProvider.Create(displayName, author, null, tasks);
    }

    /// <summary>
    /// Deletes every task running <paramref name="assembly"/>, whatever its arguments.
    /// </summary>
    /// <returns><c>true</c> if at least one was deleted</returns>
    public static bool Unregister(this IScheduledTaskProvider scheduledTaskProvider, Assembly assembly)
    {
        var tasks = scheduledTaskProvider.GetTasks()
            .Where(t => DotNetProcessInvocation.FromCommandLine(t.ApplicationPath, t.Parameters ?? "").ApplicationPath == assembly.Location)
            .ToArray();
        return tasks.Length > 0 && scheduledTaskProvider.Delete(tasks);
    }
}
