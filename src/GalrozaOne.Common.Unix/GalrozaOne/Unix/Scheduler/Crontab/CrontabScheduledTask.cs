namespace GalrozaOne.Unix.Scheduler.Crontab;

using System;
using System.Collections.Generic;
using GalrozaOne.Scheduler;

/// <summary>
/// Represents a crontab task (a schedule that has been gathered from the crontab).
/// </summary>
/// <seealso cref="GalrozaOne.Scheduler.ScheduledTask" />
public class CrontabScheduledTask : GalrozaOne.Scheduler.ScheduledTask, ICloneable, IEqualityComparer<CrontabScheduledTask>
{
    private readonly string _user;
    private readonly TaskCrontabLine _crontabLine;

    /// <summary>
    /// Initializes a new instance of the <see cref="CrontabScheduledTask"/> class.
    /// </summary>
    public CrontabScheduledTask(string applicationPath, string parameters,
        DayOfWeek dayOfWeek, TimeSpan startHourOfDay, string user, TaskCrontabLine crontabLine)
        : base(applicationPath, parameters, dayOfWeek, startHourOfDay)
    {
        _user = user;
        _crontabLine = crontabLine;
    }

    /// <summary>
    /// Gets the user.
    /// </summary>
    public string User => _user;

    /// <summary>
    /// Gets the crontab line.
    /// </summary>
    public TaskCrontabLine CrontabLine => _crontabLine;

    /// <summary>
    /// Clones this instance.
    /// </summary>
    public CrontabScheduledTask Clone() => new(ApplicationPath, Parameters, DayOfWeek, StartHourOfDay, User, CrontabLine);
    object ICloneable.Clone() => Clone();

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="CrontabScheduledTask"/> to compare with this instance.</param>
    public bool Equals(CrontabScheduledTask? other)
    {
        // Two tasks are equal when the base task fields and the user match; the owning crontab
        // line is ignored, so tasks from different files can be equal.
        return other != null && base.Equals(other) && User == other.User;
    }

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    public override bool Equals(object? obj)
    {
        // Exact type comparison, so an instance of a derived type never equals a base instance.
        if (GetType() != obj?.GetType())
            return false;
        return Equals(obj as CrontabScheduledTask);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    public override int GetHashCode()
    {
        // The user is left out of the hash; equal tasks still hash alike since equality includes
        // the base fields.
        return base.GetHashCode();
    }

    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    public bool Equals(CrontabScheduledTask? x, CrontabScheduledTask? y)
    {
        // ReSharper disable once ConditionIsAlwaysTrueOrFalse
        if (x == null)
            return y == null;
        // Delegates to the instance Equals, so a null y with a non-null x gives false.
        return x.Equals(y);
    }

    /// <summary>
    /// Returns a hash code for the specified instance.
    /// </summary>
    public int GetHashCode(CrontabScheduledTask obj) => obj.GetHashCode();
}
