using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne
{
    [Serializable]
    [DebuggerDisplay("{DayOfWeek}/{HourOfDay}")]
    public partial struct HourOfWeek : ISerializable, IFormattable
    {
        /// <summary>
        /// Ticks since Sunday 00:00. Comparisons order Sunday first and never wrap, so Saturday
        /// 23:00 is greater than Sunday 01:00.
        /// </summary>
        private readonly long _ticks;
        /// <summary>
        /// Initializes a new instance of <code>HourOfWeek</code> struct.
        /// </summary>
        /// <param name="dayOfWeek">Day of week.</param>
        /// <param name="hourOfDay">Hour of day.</param>
        public HourOfWeek(DayOfWeek dayOfWeek, double hourOfDay)
        {
            // Hours past 24 wrap within the same day, rounded to the nearest tick. For example,
            // Tuesday at 13.5 gives 2 × 864,000,000,000 + 13.5 × 36,000,000,000 =
            // 2,214,000,000,000 ticks.
            _ticks = ((int)dayOfWeek) * TimeSpan.TicksPerDay +
                 (long)Math.Round((hourOfDay % 24) * TimeSpan.TicksPerHour);
        }

        /// <summary>
        /// Initializes a new instance of <code>HourOfWeek</code> struct.
        /// </summary>
        /// <param name="dayOfWeek">Day of week.</param>
        /// <param name="hourOfDay">Hour of day.</param>
        public HourOfWeek(DayOfWeek dayOfWeek, TimeSpan hourOfDay)
        {
            // Only the time-of-day part counts, so a span of 1 day 2 hours adds 2 hours.
            _ticks = ((int)dayOfWeek) * TimeSpan.TicksPerDay + hourOfDay.Ticks % TimeSpan.TicksPerDay;
        }

        /// <summary>
        /// Initializes a new instance of <code>HourOfWeek</code> struct.
        /// </summary>
        private HourOfWeek(long ticks)
        {
            // Wraps into one week, so 8 days of ticks becomes Monday 00:00.
            _ticks = ticks % TimeSpan.TicksPerWeek;
        }

        /// <summary>
        /// Initializes a new instance of <code>HourOfWeek</code> struct.
        /// </summary>
        /// <param name="dateTime">Date/Time to compute day of week/time.</param>
        public HourOfWeek(DateTime dateTime)
        {
            // The date and sub-millisecond ticks are dropped. The day comes from the DateTime as
            // given, with no time zone conversion.
            var hourOfDay = new TimeSpan(0, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
            _ticks = ((int)dateTime.DayOfWeek) * TimeSpan.TicksPerDay + hourOfDay.Ticks;
        }

        /// <summary>
        /// Initializes a new instance of <code>HourOfWeek</code> struct.
        /// </summary>
        private HourOfWeek(SerializationInfo info, StreamingContext context)
        {
            // This name must match the one written in GetObjectData.
            _ticks = info.GetValue<long>("Ticks");
        }

        /// <summary>
        /// Gets the day of week.
        /// </summary>
        /// <value>
        /// The day of week.
        /// </value>
        public DayOfWeek DayOfWeek => (DayOfWeek)(_ticks / TimeSpan.TicksPerDay);

        /// <summary>
        /// Gets the hour of day as double.
        /// </summary>
        /// <value>
        /// The hour of day.
        /// </value>
        public double HourOfDayDouble => (double)((_ticks % TimeSpan.TicksPerDay) / (decimal)TimeSpan.TicksPerHour % 24);

        /// <summary>
        /// Gets the hour of day.
        /// </summary>
        /// <value>
        /// The hour of day.
        /// </value>
        public TimeSpan HourOfDay => TimeSpan.FromTicks(_ticks % TimeSpan.TicksPerDay);

        /// <summary>
        /// Gets this instance as a TimeSpan (elapsed from begining of week from <see cref="DayOfWeek.Sunday"/>).
        /// </summary>
        /// <returns/>
        private TimeSpan AsTimeSpan() => TimeSpan.FromTicks(_ticks);

        #region ISerializable
        /// <summary>
        /// Serializes the instance into a <see cref="SerializationInfo"/>.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data. </param>
        /// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization. </param>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Ticks", _ticks);
        }
        #endregion

        #region Operators
        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="hourOfWeek">The hour of week.</param>
        /// <param name="timeSpan">The time span.</param>
        /// <returns/>
        public static HourOfWeek operator +(HourOfWeek hourOfWeek, TimeSpan timeSpan)
        {
            return new HourOfWeek(hourOfWeek.AsTimeSpan() + timeSpan);
        }

        /// <summary>
        /// Implements the operator -.
        /// </summary>
        /// <param name="hourOfWeek">The hour of week.</param>
        /// <param name="timeSpan">The time span.</param>
        /// <returns/>
        public static HourOfWeek operator -(HourOfWeek hourOfWeek, TimeSpan timeSpan)
        {
            return new HourOfWeek(hourOfWeek.AsTimeSpan() - timeSpan);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="a">First hour of week.</param>
        /// <param name="b">Second hour of week.</param>
        /// <returns/>
        public static bool operator ==(HourOfWeek a, HourOfWeek b)
        {
            return a._ticks == b._ticks;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="a">First hour of week.</param>
        /// <param name="b">Second hour of week.</param>
        /// <returns/>
        public static bool operator !=(HourOfWeek a, HourOfWeek b)
        {
            return a._ticks != b._ticks;
        }

        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name="a">First hour of week.</param>
        /// <param name="b">Second hour of week.</param>
        /// <returns/>
        public static bool operator <(HourOfWeek a, HourOfWeek b)
        {
            return a._ticks < b._ticks;
        }

        /// <summary>
        /// Implements the operator &lt;=.
        /// </summary>
        /// <param name="a">First hour of week.</param>
        /// <param name="b">Second hour of week.</param>
        /// <returns/>
        public static bool operator <=(HourOfWeek a, HourOfWeek b)
        {
            return a._ticks <= b._ticks;
        }

        /// <summary>
        /// Implements the operator >.
        /// </summary>
        /// <param name="a">First hour of week.</param>
        /// <param name="b">Second hour of week.</param>
        /// <returns/>
        public static bool operator >(HourOfWeek a, HourOfWeek b)
        {
            return a._ticks > b._ticks;
        }

        /// <summary>
        /// Implements the operator >=.
        /// </summary>
        /// <param name="a">First hour of week.</param>
        /// <param name="b">Second hour of week.</param>
        /// <returns/>
        public static bool operator >=(HourOfWeek a, HourOfWeek b)
        {
            return a._ticks >= b._ticks;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object">Object</see> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object">Object</see> to compare with this instance.</param>
        /// <returns/>
        public override bool Equals(object? obj)
        {
            if (obj is HourOfWeek hourOfWeek)
                return _ticks == hourOfWeek._ticks;
            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns/>
        public override int GetHashCode()
        {
            return _ticks.GetHashCode();
        }

        /// <summary>
        /// Format and provider are ignored, so the output is always like "Tuesday/13:30:00".
        /// </summary>
        public string ToString(string? format, IFormatProvider? formatProvider)
        {
            return $"{DayOfWeek}/{HourOfDay}";
        }

        #endregion

        /// <summary>
        /// Moves the input to this day and time within its week, using the offset's own clock time
        /// rather than UTC. With forceBefore, a target later in the week is pulled back by days(7),
        /// so the result is never after the input. For example, input Wednesday 10:00 with target
        /// Friday 09:00 gives +47 h, then −121 h, which is the previous Friday. A matching time
        /// returns the input unchanged.
        /// </summary>
        public DateTimeOffset ApplyTo(DateTimeOffset dateTimeOffset, bool forceBefore = true)
        {
            var delta = (AsTimeSpan() - new HourOfWeek(dateTimeOffset.DateTime).AsTimeSpan());
            if (forceBefore && delta > TimeSpan.Zero)
                delta -= UnitsUtility.days(7);
            return dateTimeOffset + delta;
        }

        /// <summary>
        /// Follows the same rules as the DateTimeOffset overload, on the DateTime's own clock time.
        /// </summary>
        public DateTime ApplyTo(DateTime dateTime, bool forceBefore = true)
        {
            var delta = (AsTimeSpan() - new HourOfWeek(dateTime).AsTimeSpan());
            if (forceBefore && delta > TimeSpan.Zero)
                delta -= UnitsUtility.days(7);
            return dateTime + delta;
        }
    }
}
