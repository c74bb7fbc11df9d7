using GalrozaOne.IO.FS9.Component;
using GalrozaOne.Reflection;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// Snapshot extensions
    /// </summary>
    public static class IComponentSystem9Extension
    {
        /// <summary>
        /// Tries the get path in snapshot.
        /// </summary>
        /// <param name="snapshot">The fileSystem.</param>
        /// <param name="path">The path.</param>
        /// <param name="pathInSnapshot">The file on temporary representation.</param>
        /// <returns>
        /// true if a file was found in snapshot
        /// </returns>
        public static bool TryGetPathInSnapshot(this IComponentSystem9 snapshot, EntryPath path, out EntryPath? pathInSnapshot)
        {
            // Starts as null so every false return leaves the out value cleared; callers can rely
            // on null whenever the method returns false.
            pathInSnapshot = null;
            var safePath = snapshot.GetSafePath(path);
            // A safe path equal to the input means the snapshot offers no separate copy, so it is
            // reported as not found, just like a null lookup.
            if (safePath == null || safePath == path)
                return false;

            // Only reached when the snapshot mapped the path to a different location.
            pathInSnapshot = safePath;
            return true;
        }

        /// <summary>
        /// Gets the temporary path.
        /// </summary>
        /// <param name="fileSystem">The fileSystem.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static EntryPath? GetSafePath(this IComponentSystem9 fileSystem, EntryPath path) => fileSystem.AsService<ISnapshotComponentSystem9>()?.GetSafePath(path);

        /// <summary>
        /// Gets the unsafe path, if any
        /// </summary>
        /// <param name="fileSystem">The fileSystem.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static EntryPath? GetUnSafePath(this IComponentSystem9 fileSystem, EntryPath path) => fileSystem.AsService<ISnapshotComponentSystem9>().GetUnSafePath(path);

        /// <summary>
        /// Determines whether this path is a new file.
        /// </summary>
        /// <param name="fileSystem">The fileSystem.</param>
        /// <param name="path">The path.</param>
        /// <returns>
        ///   <c>true</c> if is new file, it has been touched
        /// </returns>
        public static bool IsCreatedDuringBackup(this IComponentSystem9 fileSystem, EntryPath path) => fileSystem.AsService<ISnapshotComponentSystem9>()?.IsCreatedDuringBackup(path) == true;

        /// <summary>
        /// Gets the child paths representation from snapshot; may not be existing as files in the underlying system,
        /// but craft a new directory path from any existing file path below the path
        /// </summary>
        /// <param name="fileSystem">The fileSystem.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static IEnumerable<EntryPath>? GetChildPathsInSnapshot(this IComponentSystem9 fileSystem, EntryPath path) => fileSystem.AsService<ISnapshotComponentSystem9>()?.GetChildPathsInSnapshot(path);
    }
}
