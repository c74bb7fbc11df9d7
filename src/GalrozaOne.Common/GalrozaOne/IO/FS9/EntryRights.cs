using System;
using System.Security.AccessControl;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// Entry rights.
    /// </summary>
    [Flags]
    public enum EntryRights
    {
        /// <summary>
        /// Write to the file itself.
        /// </summary>
        SelfWrite = 1,
        /// <summary>
        /// Create children.
        /// </summary>
        ChildrenWrite = 2,
    }
}
