using System;
using GalrozaOne.Formattable;

namespace GalrozaOne.Utility;

/// <summary>
/// Dates and days as values that templates format (with the format the template gives)
/// </summary>
public static class FormattableExtensions
{
    /// <summary>
    /// Gets the date as a formattable value.
    /// </summary>
    public static FormattableDateTime ToFormattable(this DateTimeOffset dateTimeOffset) => new(dateTimeOffset);

    /// <summary>
    /// Gets the date as a formattable value; null when there is no date.
    /// </summary>
    public static FormattableDateTime? ToFormattable(this DateTimeOffset? dateTimeOffset) => dateTimeOffset is { } value ? new(value) : null;

    /// <summary>
    /// Gets the day as a formattable value.
    /// </summary>
    public static FormattableDayOfWeek ToFormattable(this DayOfWeek dayOfWeek) => new(dayOfWeek);
}
