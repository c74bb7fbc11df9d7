using System;

namespace GalrozaOne.IO.Time
{
    /// <summary>
    /// A very basic timer
    /// </summary>
    /// <remarks>
    /// This implementation per-se consumes very few resources, simple and fast.
    /// It doesn't involve actual threading. It is designed for simple cases where
    /// there is only one thread involved. Or it is assumed here. Otherwise, more
    /// cleverness would have to be added to avoid threading issues.
    /// </remarks>
    public class LocalTimer
    {
        /// <summary>
        /// Both times are UTC, so the difference is not affected by local clock changes such as
        /// daylight saving.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Null means the timer is running; once set, Value is frozen at the stop time.
        /// </summary>
        private DateTime? _stopTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTimer"/> class.
        /// </summary>
        public LocalTimer()
        {
            Start();
        }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public TimeSpan Value
        {
            get
            {
                // While running, elapsed time is measured against the current time on every read,
                // so successive reads grow.
                return (_stopTime ?? GalrozaOne.Time.Now.DateTimeUtc) - _startTime;
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // Restarting also clears any earlier stop, so Start works as a reset.
            _startTime = GalrozaOne.Time.Now.DateTimeUtc;
            _stopTime = null;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // Calling Stop again moves the stop time forward; there is no pause, so time between
            // Stop and Start is never accumulated.
            _stopTime = GalrozaOne.Time.Now.DateTimeUtc;
        }
    }
}
