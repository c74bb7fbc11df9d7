using Mono.Unix.Native;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// An open directory stream (DIR*), closed on dispose.
    /// </summary>
    public sealed class DirectoryHandle : IDisposable
    {
        private nint handle;

        /// <summary>
        /// Takes the handle returned by opendir.
        /// </summary>
        public DirectoryHandle(nint handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Whether opendir succeeded.
        /// </summary>
        public bool IsValid => handle != IntPtr.Zero;

        public static explicit operator nint(DirectoryHandle directoryHandle) => directoryHandle.handle;

        public void Dispose()
        {
            if (handle == IntPtr.Zero)
                return;
            Syscall.closedir(handle);
            handle = IntPtr.Zero;
        }
    }
}
