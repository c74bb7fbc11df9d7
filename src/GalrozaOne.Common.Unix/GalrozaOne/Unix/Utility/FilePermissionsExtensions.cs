using GalrozaOne.IO.FS9;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.Utility
{
    /// <summary>
    /// <see cref="FilePermissions"/> extensions
    /// </summary>
    public static class FilePermissionsExtensions
    {
        /// <summary>
        /// Converts given <see cref="FilePermissions"/> to (partial) <see cref="EntryVersionType"/>
        /// </summary>
        /// <param name="filePermissions">The file permissions.</param>
        /// <returns>Partial <see cref="EntryVersionType"/>.</returns>
        /// <exception cref="ArgumentException">Unknown permissions: {filePermissions:X};filePermissions</exception>
        public static EntryVersionType ToPartialEntryVersionType(this FilePermissions filePermissions)
        {
            // Only the file-type bits under S_IFMT are compared, so permission, setuid and sticky
            // bits never change the result.
            switch (filePermissions & FilePermissions.S_IFMT)
            {
                case FilePermissions.S_IFIFO:
                    return EntryVersionType.Fifo;
                case FilePermissions.S_IFCHR:
                    return EntryVersionType.CharacterDevice;
                case FilePermissions.S_IFDIR:
                    return EntryVersionType.Directory;
                case FilePermissions.S_IFBLK:
                    return EntryVersionType.BlockDevice;
                case FilePermissions.S_IFREG:
                    return EntryVersionType.File;
                case FilePermissions.S_IFLNK:
                    return EntryVersionType.FileSymlink;
                case FilePermissions.S_IFSOCK:
                    return EntryVersionType.Socket;
                // Any type value outside the seven handled ones is rejected instead of being
                // mapped to a default entry type.
                default:
                    throw new ArgumentException($"Unknown permissions: {filePermissions:X}", nameof(filePermissions));
            }
        }

        /// <summary>
        /// Converts given <see cref="FilePermissions"/> to <see cref="EntryVersionAttributes"/>
        /// </summary>
        /// <param name="filePermissions">The file permissions.</param>
        /// <returns><see cref="EntryVersionAttributes"/>.</returns>
        public static EntryVersionAttributes ToEntryVersionAttributes(this FilePermissions filePermissions)
        {
            // Every mode yields no attributes, whatever its permission bits.
            return EntryVersionAttributes.None;
        }
    }
}
