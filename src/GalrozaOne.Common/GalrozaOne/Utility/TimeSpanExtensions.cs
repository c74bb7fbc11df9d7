/*
 * Rounds TimeSpans to the nearest second or minute and formats them as hours:minutes:seconds.
 */
using System;

namespace GalrozaOne.Utility;

public static class TimeSpanExtensions
{
    public static TimeSpan RoundToSecond(this TimeSpan timeSpan)
    {
        // Math.Round rounds halves to even, so 2.5 seconds gives 2 and 3.5 gives 4.
        return TimeSpan.FromSeconds(Math.Round(timeSpan.TotalSeconds));
    }

    public static TimeSpan? RoundToMinute(this TimeSpan? timeSpan)
    {
        return timeSpan == null ? null : timeSpan.Value.RoundToMinute();
    }

    public static TimeSpan RoundToMinute(this TimeSpan timeSpan)
    {
        return TimeSpan.FromMinutes(Math.Round(timeSpan.TotalMinutes));
    }

    public static string ToString(this TimeSpan timeSpan)
    {
        // hh shows only the hours part, so whole days are dropped.
        return timeSpan.ToString("hh\\:mm\\:ss");
    }
}
