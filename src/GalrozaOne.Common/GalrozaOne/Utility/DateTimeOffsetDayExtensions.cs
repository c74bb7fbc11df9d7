using System;

namespace GalrozaOne.Utility;

/// <summary>
/// Days of dates with offsets
/// </summary>
public static class DateTimeOffsetDayExtensions
{
    /// <summary>
    /// Gets the start of the day (midnight at the same offset).
    /// </summary>
    public static DateTimeOffset GetDate(this DateTimeOffset dateTimeOffset) => new(dateTimeOffset.Date, dateTimeOffset.Offset);
}
