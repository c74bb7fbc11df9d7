/*
 * Countdown that records Now.DateTimeOffset at construction and reports the time left, clamped at
 * zero. Implicit conversions let a TimeSpan start a countdown and a TimeOut stand in for its
 * remaining TimeSpan.
 */
using System;

namespace GalrozaOne.Time;

public class TimeOut
{
    private readonly TimeSpan timeout;
    private readonly DateTimeOffset start;
    public TimeOut(TimeSpan timeout)
    {
        this.timeout = timeout;
        start = Now.DateTimeOffset;
    }

    public TimeSpan Remaining
    {
        get
        {
            // E.g. a 5-second timeout read after 2 seconds gives 3 seconds; read after 7 seconds
            // it gives zero.
            TimeSpan delta = Now.DateTimeOffset - start;
            TimeSpan timeout = this.timeout - delta;
            if (timeout < TimeSpan.Zero)
                timeout = TimeSpan.Zero;
            return timeout;
        }
    }

    public static implicit operator TimeSpan(TimeOut timeOut)
    {
        return timeOut.Remaining;
    }

    public static implicit operator TimeOut(TimeSpan timeSpan)
    {
        return new TimeOut(timeSpan);
    }
}
