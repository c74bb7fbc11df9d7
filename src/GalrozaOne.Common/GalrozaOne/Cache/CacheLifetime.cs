namespace GalrozaOne.Cache
{
    using System;

    /// <summary>
    /// Object wrapping cache expiration and capacity
    /// </summary>
    public class CacheLifetime
    {
        /// <summary>
        /// Implicit conversion from integer: resulting lifetime has capacity set.
        /// </summary>
        /// <param name="capacity">The capacity.</param>
        /// <returns></returns>
        public static implicit operator CacheLifetime?(int? capacity) => new() { Capacity = capacity };

        /// <summary>
        /// Gets the capacity.
        /// </summary>
        /// <value>
        /// The capacity.
        /// </value>
        public int? Capacity { get; init; }

        /// <summary>
        /// Gets the expiration.
        /// </summary>
        /// <value>
        /// The expiration.
        /// </value>
        public TimeSpan? Expiration { get; init; }

        /// <summary>
        /// Gets a value indicating whether [sliding expiration].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [sliding expiration]; otherwise, <c>false</c>.
        /// </value>
        public bool SlidingExpiration { get; init; }
    }
}
