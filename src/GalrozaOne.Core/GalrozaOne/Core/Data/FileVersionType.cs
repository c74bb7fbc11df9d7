namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Kind of file version for VFS
    /// </summary>
    public enum FileVersionType
    {
        /// <summary>
        /// Standard version, not deleted
        /// </summary>
        Standard = 0,
        /// <summary>
        /// Deleted version
        /// </summary>
        Deleted,
    }
}
