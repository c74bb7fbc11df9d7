/*
 * Base for calendar intervals that move a DateTimeOffset; Months builds the month kind, and + lets
 * callers write date + interval, delegating to ApplyTo.
 */
using System;

namespace GalrozaOne.Time.Interval;

public abstract class TimeInterval
{
    public abstract DateTimeOffset ApplyTo(DateTimeOffset dateTimeOffset);

    public static TimeInterval Months(int months)
    {
        return new MonthsTimeInterval(months);
    }
    public static DateTimeOffset operator +(DateTimeOffset dateTimeOffset, TimeInterval interval)
    {
        return interval.ApplyTo(dateTimeOffset);
    }
}
