/*
 * Maps file system attributes to the entry-version attribute and type values. The attribute
 * conversion keeps a fixed set of flags, and the type conversion picks one of four kinds.
 */
namespace GalrozaOne.Utility
{
    using GalrozaOne.IO.FS9;
    using System.IO;

    /// <summary>
    ///     Extensions for <see cref="FileAttributes"/>
    /// </summary>
    public static class FileAttributesExtensions
    {
        /// <summary>
        ///     Converts file attributes to value attributes
        /// </summary>
        public static EntryVersionAttributes ToEntryVersionAttributes(this FileAttributes fileAttributes)
        {
            // Every flag outside the seven listed, such as Directory or ReparsePoint, is cleared
            // before the cast, and the cast keeps the remaining bit values unchanged.
            return (EntryVersionAttributes)(fileAttributes & (FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System
                | FileAttributes.Archive | FileAttributes.SparseFile | FileAttributes.Compressed | FileAttributes.Encrypted));
        }

        /// <summary>
        ///     Converts file attributes to entry version
        /// </summary>
        public static EntryVersionType ToEntryVersionType(this FileAttributes fileAttributes)
        {
            // The reparse point is tested first, so a directory link yields DirectorySymlink
            // rather than Directory.
            if (fileAttributes.HasAny(FileAttributes.ReparsePoint))
            {
                if (fileAttributes.HasAny(FileAttributes.Directory))
                    return EntryVersionType.DirectorySymlink;
                return EntryVersionType.FileSymlink;
            }
            if (fileAttributes.HasAny(FileAttributes.Directory))
                return EntryVersionType.Directory;
            return EntryVersionType.File;
        }
    }
}
