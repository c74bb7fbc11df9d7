/*
 * Shifts a DateTimeOffset by a fixed, possibly negative, number of calendar months through
 * AddMonths.
 */
using System;

namespace GalrozaOne.Time.Interval;

public class MonthsTimeInterval : TimeInterval
{
    private readonly int months;

    public MonthsTimeInterval(int months)
    {
        this.months = months;
    }

    public override DateTimeOffset ApplyTo(DateTimeOffset dateTimeOffset)
    {
        return dateTimeOffset.AddMonths(months);
    }
}
