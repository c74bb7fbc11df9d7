namespace GalrozaOne.Core.Report
{
    /// <summary>
    /// Session abort reason
    /// </summary>
    public enum SessionAbortReason
    {
        /// <summary>
        /// User aborted manually
        /// </summary>
        UserAborted = 0,

        /// <summary>
        /// Backup start script failure
        /// </summary>
        BackupStartScript,

        /// <summary>
        /// Backup end script failure
        /// </summary>
        BackupEndScript,

        /// <summary>
        /// Backup file error script
        /// </summary>
        BackupFileErrorScript,

        /// <summary>
        /// Restore start script failure
        /// </summary>
        RestoreStartScript,

        /// <summary>
        /// Restore end script failure
        /// </summary>
        RestoreEndScript,

        /// <summary>
        /// Schedule timeout reached
        /// </summary>
        ScheduleTimeout,

        /// <summary>
        /// Unknown reason
        /// </summary>
        Unknown,

        /// <summary>
        /// Connection error
        /// </summary>
        Connection,

        /// <summary>
        /// Internal failure
        /// </summary>
        Internal,

        /// <summary>
        /// Account locked
        /// </summary>
        AccountLocked,
    }
}
