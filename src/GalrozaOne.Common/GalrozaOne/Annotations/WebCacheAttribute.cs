using System;
using GalrozaOne.Utility;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Mark a WEB function that the returned value can be cached for specified duration
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class WebCacheAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the duration (never expires = 0).
        /// </summary>
        /// <value>
        /// The duration (default = 60mn).
        /// </value>
        public TimeSpan Duration { get; set; } = 60.Minutes();
        /// <summary>
        /// Gets or sets the duration in s(0 = never expires).
        /// </summary>
        /// <value>
        /// The duration in S.
        /// </value>
        public long DurationS { get => (long)Duration.TotalSeconds; set => Duration = TimeSpan.FromSeconds(value); }

        /// <summary>
        /// Gets or sets the duration in mn (0 = never expires).
        /// </summary>
        /// <value>
        /// The duration in MN.
        /// </value>
        public double DurationMn { get => Duration.TotalMinutes; set => Duration = TimeSpan.FromMinutes(value); }
        /// <summary>
        /// Gets or sets the duration in h (0 = never expires).
        /// </summary>
        /// <value>
        /// The duration in H.
        /// </value>
        public double DurationH { get => Duration.TotalHours; set => Duration = TimeSpan.FromHours(value); }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WebCacheAttribute"/> never expires.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [never expires]; otherwise, <c>false</c>.
        /// </value>
        public bool NeverExpires { get => Duration == TimeSpan.Zero; set => Duration = value ? TimeSpan.Zero : 60.Minutes(); }
    }
}
