using Mono.Unix.Native;

namespace GalrozaOne.Unix.Utility
{
    /// <summary>
    /// A bunch of <see cref="DateTime"/> and <see cref="Timespec"/> extensions
    /// </summary>
    public static class TimeUtility
    {
        /// <summary>
        /// Converts <see cref="Timespec"/> to <see cref="DateTime"/>
        /// </summary>
        /// <param name="timespec">The timespec.</param>
        /// <returns><see cref="DateTime"/></returns>
        public static DateTime ToDateTime(this Timespec timespec)
        {
            // Seconds and nanoseconds are taken as they stand; a value out of the DateTime range throws.
            return DateTime.UnixEpoch.AddSeconds(timespec.tv_sec).AddTicks(timespec.tv_nsec / TimeSpan.NanosecondsPerTick);
        }

        /// <summary>
        /// Converts <see cref="Timespec"/> to <see cref="DateTime"/>
        /// Returns null in case of exception (overflow).
        /// </summary>
        /// <param name="timespec">The timespec.</param>
        /// <returns>If successful, a <see cref="DateTime"/>; otherwise, null.</returns>
        public static DateTime? ToSafeDateTime(this Timespec timespec)
        {
            // Any exception from the conversion, overflow included, is caught here, so callers
            // only need to handle a null result.
            try
            {
                return timespec.ToDateTime();
            }
            catch
            {
                // ToDateTime may be unhappy: ignore
            }
            return null;
        }
    }
}
