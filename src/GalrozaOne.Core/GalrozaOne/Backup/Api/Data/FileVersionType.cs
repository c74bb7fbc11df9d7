namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Version type (or file state, whatever name).
    /// </summary>
    public enum FileVersionType {
        /// <summary>
        /// Standard version (never deleted file).
        /// </summary>
        Standard,

        /// <summary>
        /// Deleted file.
        /// </summary>
        Deleted,
        Committed,
    }
}
