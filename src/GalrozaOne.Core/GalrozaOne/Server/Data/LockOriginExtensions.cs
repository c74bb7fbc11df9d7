namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Extension for <see cref="LockOrigin"/>.
    /// </summary>
    public static class LockOriginExtensions
    {
        /// <summary>
        /// Gets the priority of the lock.
        /// </summary>
        public static LockPriority GetPriority(this LockOrigin lockOrigin)
        {
            // The priority is the bit field masked by 0xF0000 in the origin value; the lower bits
            // are dropped, so origins differing only there share one priority.
            return (LockPriority)((int)lockOrigin & 0xF0000);
        }
    }
}
