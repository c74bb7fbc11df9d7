namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Connection status for LED
    /// </summary>
    public enum ConnectionStatus {
        /// <summary>
        /// The target is down or unreachable
        /// </summary>
        IsDown,

        /// <summary>
        /// The target has an important number of failures (typically 20%)
        /// </summary>
        HasFailures,

        /// <summary>
        /// The target is up
        /// </summary>
        IsUp,
        Unknown,
    }
}
