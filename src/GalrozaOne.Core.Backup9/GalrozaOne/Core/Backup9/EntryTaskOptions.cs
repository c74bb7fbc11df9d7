using System;

namespace GalrozaOne.Core.Backup9
{
    /// <summary>
    /// Task options
    /// </summary>
    [Flags]
    public enum EntryTaskOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Opens the symlink
        /// </summary>
        OpenSymlink = 0x01,
        /// <summary>
        /// Use change tracking
        /// </summary>
        UseChangeTracking = 0x02,
    }
}
