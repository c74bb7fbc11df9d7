namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Kind of version for CDP
    /// Delay
    /// Interval
    /// </summary>
    /// <seealso cref="GalrozaOne.Backup.Api.FileVersion" />
    public enum ContinuousDataProtectionType {
        /// <summary>
        /// Save file with a delay after last change.
        /// If change is repeated, save is shifted (not cumulated).
        /// </summary>
        DelayBeforeSave = 0,

        /// <summary>
        /// Saves a file at regular intervals
        /// </summary>
        SaveInterval = 1,
        Disabled = 2,
    }
}
