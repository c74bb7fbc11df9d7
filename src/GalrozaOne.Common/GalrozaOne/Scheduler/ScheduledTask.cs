using System;
using GalrozaOne.Time;

namespace GalrozaOne.Scheduler;

/// <summary>
/// A weekly task of the system scheduler: a program with its parameters, started on a day of week at an hour of day.
/// </summary>
public class ScheduledTask : IEquatable<ScheduledTask>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScheduledTask"/> class.
    /// </summary>
    /// <param name="applicationPath">The program to start.</param>
    /// <param name="parameters">Its command line parameters.</param>
    /// <param name="dayOfWeek">The day of week.</param>
    /// <param name="startHourOfDay">The start hour of day.</param>
    /// <param name="duration">The longest run, when the scheduler can limit tasks.</param>
    /// <param name="startWhenAvailable">Whether a missed start runs as soon as possible.</param>
    public ScheduledTask(string applicationPath, string parameters, DayOfWeek dayOfWeek, TimeSpan startHourOfDay,
        TimeSpan? duration = null, bool startWhenAvailable = false)
    {
        ApplicationPath = applicationPath;
        Parameters = parameters;
        DayOfWeek = dayOfWeek;
        StartHourOfDay = startHourOfDay;
        Duration = duration;
        StartWhenAvailable = startWhenAvailable;
    }

    /// <summary>
    /// Gets the program to start.
    /// </summary>
    public string ApplicationPath { get; }

    /// <summary>
    /// Gets the command line parameters.
    /// </summary>
    public string Parameters { get; }

    /// <summary>
    /// Gets the day of week.
    /// </summary>
    public DayOfWeek DayOfWeek { get; }

    /// <summary>
    /// Gets the start hour of day.
    /// </summary>
    public TimeSpan StartHourOfDay { get; }

    /// <summary>
    /// Gets the longest run, if any.
    /// </summary>
    public TimeSpan? Duration { get; }

    /// <summary>
    /// Gets whether a missed start runs as soon as possible.
    /// </summary>
    public bool StartWhenAvailable { get; }

    /// <summary>
    /// Gets the start as hour of week.
    /// </summary>
    public HourOfWeek StartHourOfWeek => new(DayOfWeek, StartHourOfDay);

    /// <summary>
    /// Gets the next start at or after <paramref name="from"/> (now by default).
    /// </summary>
    public DateTime? GetNextSchedule(DateTime? from)
    {
        var start = from ?? DateTime.Now;
        var previous = StartHourOfWeek.ApplyTo(start);
        return previous < start ? previous.AddDays(7) : previous;
    }

    /// <summary>
    /// Two tasks are equal when they start the same program with the same parameters at the same time of the week.
    /// </summary>
    public bool Equals(ScheduledTask? other)
        => other is not null && ApplicationPath == other.ApplicationPath && Parameters == other.Parameters
           && DayOfWeek == other.DayOfWeek && StartHourOfDay == other.StartHourOfDay;

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as ScheduledTask);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(ApplicationPath, Parameters, DayOfWeek, StartHourOfDay);

    /// <inheritdoc />
    public override string ToString() => $"{DayOfWeek}/{StartHourOfDay}: {ApplicationPath} {Parameters}";
}
