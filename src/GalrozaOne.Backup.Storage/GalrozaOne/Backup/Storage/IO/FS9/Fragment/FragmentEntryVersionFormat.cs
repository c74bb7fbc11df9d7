namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    /// <summary>
    /// Format of the version.
    /// </summary>
    public enum FragmentEntryVersionFormat
    {
        /// <summary>
        /// The numeric values may be stored, so keep them fixed.
        /// </summary>
        Folder = 0,
        Tar = 1
    }
}
