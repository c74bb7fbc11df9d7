namespace GalrozaOne.Core.Options
{
    /// <summary>
    /// Allows to specify that data on source and target should be checked
    /// </summary>
    public enum IntegrityCheckLevel
    {
        /// <summary>
        /// No integrity checking
        /// </summary>
        None = 0,
        /// <summary>
        /// Only compare the latest version of each copied item (fast)
        /// </summary>
        LatestVersion = 1,
        /// <summary>
        /// Scan all backups (long, should schedule)
        /// </summary>
        AllVersions = 2,
    }
}
