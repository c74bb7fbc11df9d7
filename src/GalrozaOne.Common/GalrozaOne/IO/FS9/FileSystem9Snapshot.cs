namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// A file system borrowed from a given timestamp
    /// </summary>
    /// <remarks>It can be read, behave like a read-only file system; it actually shares the same content that a file system</remarks>
    public static class FileSystem9Snapshot
    {
        /// <summary>
        /// Abort is 0, so a default ComponentSelection stops the search. Dig continues deeper
        /// without selecting; Select stops at the current component.
        /// </summary>
        public enum ComponentSelection
        {
            /// <summary>
            /// No version exists at this timestamp, abort
            /// </summary>
            Abort,
            /// <summary>
            /// Goes deepter anyway
            /// </summary>
            Dig,
            /// <summary>
            /// Found the right version, stop
            /// </summary>
            Select,
        }

        /// <summary>
        /// Gets the current component (like a folder)
        /// </summary>
        /// <param name="path">The path.</param>
        public delegate ComponentSelection ComponentSelector(FileSystemComponentPart path);
    }
}
