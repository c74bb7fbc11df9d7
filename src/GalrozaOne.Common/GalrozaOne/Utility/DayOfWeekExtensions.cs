using System;
using GalrozaOne.Time;

namespace GalrozaOne.Utility;

/// <summary>
/// Positions in the week, counted from Sunday 00:00 (as <see cref="HourOfWeek"/> does)
/// </summary>
public static class DayOfWeekExtensions
{
    /// <summary>
    /// Gets the time from the start of the week (Sunday 00:00) to the hour of the day.
    /// </summary>
    /// <param name="dayOfWeek">The day.</param>
    /// <param name="hourOfDay">The hour of the day.</param>
    public static TimeSpan ToTimeSpan(this DayOfWeek dayOfWeek, double hourOfDay)
        => TimeSpan.FromDays((int)dayOfWeek) + TimeSpan.FromHours(hourOfDay);

    /// <summary>
    /// Gets the day and the (whole) hour of the day that lie the time after the start of the week, wrapped into the week.
    /// </summary>
    /// <param name="timeOfWeek">The time from the start of the week.</param>
    public static (DayOfWeek DayOfWeek, int HourOfDay) ToDayOfWeekAndHourOfDay(this TimeSpan timeOfWeek)
    {
        var hourOfWeek = new HourOfWeek() + timeOfWeek;
        return (hourOfWeek.DayOfWeek, hourOfWeek.HourOfDay.Hours);
    }
}
