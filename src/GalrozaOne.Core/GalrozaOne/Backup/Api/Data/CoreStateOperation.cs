namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Current Core state operation
    /// </summary>
    public enum CoreStateOperation {
        /// <summary>
        /// No operation
        /// </summary>
        Idle,

        /// <summary>
        /// Backup operation
        /// </summary>
        Backup,

        /// <summary>
        /// Restore operation
        /// </summary>
        Restore,

        /// <summary>
        /// Loading (backup, state, etc.)
        /// </summary>
        Loading
    }
}
