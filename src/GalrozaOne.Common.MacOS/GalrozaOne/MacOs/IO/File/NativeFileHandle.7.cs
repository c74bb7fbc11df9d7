namespace GalrozaOne.MacOs.IO.File
{
    using Aspect;
    using Mono.Unix.Native;

    /// <summary>
    /// A raw file handle.
    /// </summary>
    [LightDispose]
    public class NativeFileHandle : IAutoDisposable
    {
        /// <summary>
        /// Holds -1 once closed, so the int conversion then yields -1.
        /// </summary>
        private int _fd;

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeFileHandle" /> class.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        public NativeFileHandle(int fd)
        {
            _fd = fd;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="NativeFileHandle" /> is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid => _fd > 0;

        /// <summary>
        /// Perform the actual clean-up.
        /// </summary>
        /// <param name="disposing">If <c>false</c>, <see cref="System.Object.Finalize" /> has been called.</param>
        public void LightDispose(bool disposing)
        {
            // Only descriptors above zero are closed; a handle built with 0 or a negative value is
            // never closed here.
            if (IsValid)
            {
                Syscall.close(_fd);
                // Setting -1 makes IsValid false, so a second LightDispose call (say, a dispose
                // followed by a finalizer) skips the close instead of closing the same number
                // again.
                _fd = -1;
            }
        }

        /// <summary>
        /// Implements the operator int. Returns the file descriptor.
        /// </summary>
        /// <param name="fileHandle">The file handle.</param>
        /// <returns>The file handle.</returns>
        public static implicit operator int(NativeFileHandle fileHandle) => fileHandle._fd;
    }
}
