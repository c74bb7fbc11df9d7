using System.IO;
using GalrozaOne.IO.FS9;
using Microsoft.Win32.SafeHandles;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// The stream of an open POSIX file descriptor, which it owns and closes.
    /// </summary>
    public class PosixFileStream : EntryStream
    {
        /// <summary>
        /// Wraps the open descriptor <paramref name="fileDescriptor"/> of <paramref name="entry"/>.
        /// </summary>
        public PosixFileStream(PosixFileSystem9 fileSystem, int fileDescriptor, EntryAccess access, PosixEntry entry, EntryForkID forkID, string mimeType, Type serializedType)
            : base(new FileStream(new SafeFileHandle(fileDescriptor, true), access.HasFlag(EntryAccess.Write) ? FileAccess.ReadWrite : FileAccess.Read, 1),
                entry, entry.Version, forkID, mimeType, serializedType)
        {
            FileSystem = fileSystem;
            Handle = fileDescriptor;
        }

        /// <summary>
        /// The file system that opened this stream.
        /// </summary>
        public PosixFileSystem9 FileSystem { get; }

        /// <summary>
        /// The file descriptor.
        /// </summary>
        public int Handle { get; }
    }
}
