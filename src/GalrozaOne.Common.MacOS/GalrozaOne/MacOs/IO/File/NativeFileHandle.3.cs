/*
 * Wraps a POSIX file descriptor so light disposal closes it once, and converts implicitly to the
 * raw int descriptor.
 */
using GalrozaOne.Aspect;
using Mono.Unix.Native;

namespace GalrozaOne.MacOs.IO.File
{
    /// <summary>
    /// Represent a posix file handle
    /// </summary>
    [LightDispose]
    public class NativeFileHandle: IAutoDisposable
    {
        private int _fd;

        public NativeFileHandle(int fd)
        {
            _fd = fd;
        }

        /// <inheritdoc />
        public bool IsValid => _fd > 0;

        /// <inheritdoc />
        public void LightDispose(bool disposing)
        {
            if (IsValid)
            {
                Mono.Unix.Native.Syscall.close(_fd);
                // Setting -1 makes IsValid false, so a repeated dispose skips close.
                _fd = -1;
            }
        }

        /// <summary>
        /// Yields -1 after disposal.
        /// </summary>
        public static implicit operator int(NativeFileHandle fileHandle) => fileHandle._fd;
    }
}
