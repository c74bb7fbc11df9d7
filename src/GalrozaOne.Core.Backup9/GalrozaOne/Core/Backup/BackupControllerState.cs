namespace GalrozaOne.Core.Backup
{
    /// <summary>
    /// Controller's states
    /// </summary>
    public enum BackupControllerState
    {
        /// <summary>
        /// Nothing special
        /// </summary>
        None,
        /// <summary>
        /// Paused
        /// </summary>
        Paused,
        /// <summary>
        /// User said: "stop!"
        /// </summary>
        UserInterrupted,
        /// <summary>
        /// Schedule timeout
        /// </summary>
        ScheduleTimeout,
    }
}
