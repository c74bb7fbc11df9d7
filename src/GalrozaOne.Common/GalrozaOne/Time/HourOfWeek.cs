/*
 * Represents a point in a repeating week as a tick count measured from the start of Sunday.
 * Constructors build that count from a day plus a time of day, or from a DateTime's weekday and
 * clock time. The private constructor wraps any tick value into the week. The properties split the
 * count back into a day and a time of day. Adding or subtracting a TimeSpan goes through the
 * wrapping constructor, so results roll over the week boundary. Equality and ordering use the raw
 * count, so Sunday sorts first. ApplyTo moves a DateTime to this weekday and time.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Time;

[DebuggerDisplay("{DayOfWeek}/{HourOfDay}")]
[DataContract(Name = "HourOfWeek")]
public struct HourOfWeek : IFormattable, IEquatable<HourOfWeek>
{
    private const long TicksPerWeek = 7 * TimeSpan.TicksPerDay;

    /// <summary>
    /// Serialized as the raw tick count; the init accessor stores the value as given, without the
    /// wrapping done by the private constructor.
    /// </summary>
    [DataMember(Name = "Ticks")]
    public long SerializableTicksOfWeek { get => ticksOfWeek; init => ticksOfWeek = value; }
private readonly long ticksOfWeek;
    public HourOfWeek(DayOfWeek dayOfWeek, double hourOfDay)
    {
        // hourOfDay is reduced modulo 24 and rounded to the nearest tick; e.g. Monday with 25.5
        // gives one day plus 1.5 hours of ticks.
        ticksOfWeek = (int)dayOfWeek * TimeSpan.TicksPerDay + (long)Math.Round(hourOfDay % 24 * TimeSpan.TicksPerHour);
    }

    public HourOfWeek(DayOfWeek dayOfWeek, TimeSpan hourOfDay)
    {
        // Only the time-of-day part of hourOfDay counts, so 1 day 2 hours becomes 2 hours.
        ticksOfWeek = (int)dayOfWeek * TimeSpan.TicksPerDay + hourOfDay.Ticks % TimeSpan.TicksPerDay;
    }

    private HourOfWeek(long ticks)
    {
        // C# % keeps the dividend's sign, so one hour before Sunday 00:00 gives -1 hour here and
        // is shifted up a week to Saturday 23:00.
        var weekTicks = ticks % TicksPerWeek;
        if (weekTicks < 0)
            weekTicks += TicksPerWeek;
        ticksOfWeek = weekTicks;
    }

    public HourOfWeek(DateTime dateTime)
    {
        // Built from whole clock fields, so ticks below a millisecond are dropped and the
        // DateTime's Kind plays no part.
        var timeSpan = new TimeSpan(0, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        ticksOfWeek = (int)dateTime.DayOfWeek * TimeSpan.TicksPerDay + timeSpan.Ticks;
    }

    public HourOfWeek()
    {
        ticksOfWeek = 0;
    }

    public DayOfWeek DayOfWeek
    {
        get
        {
            var dayIndex = (int)(ticksOfWeek / TimeSpan.TicksPerDay);
            return (DayOfWeek)dayIndex;
        }
    }

    public double HourOfDayDouble
    {
        get
        {
            // Decimal division keeps the fraction exact before converting to double; e.g. Tuesday
            // 01:30 gives 1.5.
            var hours = (double)((decimal)ticksOfWeek / TimeSpan.TicksPerHour % 24);
            return hours;
        }
    }

    public TimeSpan HourOfDay
    {
        get
        {
            var hourOfDay = TimeSpan.FromTicks(ticksOfWeek % TimeSpan.TicksPerDay);
            return hourOfDay;
        }
    }

    private TimeSpan ToTimeSpan()
    {
        var timeSpan = TimeSpan.FromTicks(ticksOfWeek);
        return timeSpan;
    }

    public static HourOfWeek operator +(HourOfWeek hourOfWeek, TimeSpan timeSpan)
    {
        TimeSpan ticksOfDay = hourOfWeek.ToTimeSpan() + timeSpan;
        return new HourOfWeek(ticksOfDay.Ticks);
    }

    public static HourOfWeek operator -(HourOfWeek hourOfWeek, TimeSpan timeSpan)
    {
        TimeSpan ticksOfDay = hourOfWeek.ToTimeSpan() - timeSpan;
        return new HourOfWeek(ticksOfDay.Ticks);
    }

    public static bool operator ==(HourOfWeek a, HourOfWeek b)
    {
        return a.ticksOfWeek == b.ticksOfWeek;
    }

    public static bool operator !=(HourOfWeek a, HourOfWeek b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Ordering compares ticks within one week with no wrap-around, so any Saturday is greater than
    /// any Sunday.
    /// </summary>
    public static bool operator <(HourOfWeek a, HourOfWeek b)
    {
        return a.ticksOfWeek < b.ticksOfWeek;
    }

    public static bool operator <=(HourOfWeek a, HourOfWeek b)
    {
        return a.ticksOfWeek <= b.ticksOfWeek;
    }

    public static bool operator >(HourOfWeek a, HourOfWeek b)
    {
        return a.ticksOfWeek > b.ticksOfWeek;
    }

    public static bool operator >=(HourOfWeek a, HourOfWeek b)
    {
        return a.ticksOfWeek >= b.ticksOfWeek;
    }

    public override bool Equals(object obj)
    {
        if (obj is HourOfWeek other)
        {
            return ticksOfWeek == other.ticksOfWeek;
        }

        return false;
    }

    public bool Equals(HourOfWeek other)
    {
        return ticksOfWeek == other.ticksOfWeek;
    }

    public override int GetHashCode()
    {
        return ticksOfWeek.GetHashCode();
    }

    public string ToString(string format, IFormatProvider formatProvider) => $"{DayOfWeek}/{HourOfDay}";

    public DateTime ApplyTo(DateTime dateTime, bool forceBefore = true)
    {
        // The difference of the two week positions lies within one week either way. With
        // forceBefore, a positive difference is reduced by 7.days(), so the result is not later
        // than dateTime. E.g. Monday 09:00 applied to a Wednesday 12:00 gives a delta of -2 days
        // -3 hours.
        TimeSpan dayAndHour = ToTimeSpan() - new HourOfWeek(dateTime).ToTimeSpan();
        var delta = dayAndHour;
        if (forceBefore && delta > TimeSpan.Zero)
            delta -= 7.days();
        return dateTime + delta;
    }
}
