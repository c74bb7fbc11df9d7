using System.Security.AccessControl;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// Implemented by <see cref="IFileSystem"/>s
    /// that support the <see cref="EntryRights"/> right set.
    /// </summary>
    public interface IRightsFileSystem9
    {
        /// <summary>
        /// Gets the rights.
        /// </summary>
        /// <param name="path">The path.</param>
        EntryRights GetRights(AnyPath path);

        /// <summary>
        /// Sets the rights.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="rule">The rule.</param>
        void SetRights(AnyPath path, FileSystemAccessRule rule);
    }
}
