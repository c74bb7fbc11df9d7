using GalrozaOne.Aspect;
using Mono.Unix.Native;

namespace GalrozaOne.MacOs.IO.File;

/// <summary>
/// File handle (single int)
/// </summary>
[LightDispose]
public class NativeFileHandle(int fd)
{
    /// <summary>
    /// Gets a value indicating whether this <see cref="NativeFileHandle"/> is valid.
    /// </summary>
    /// <value>
    ///   <c>true</c> if valid; otherwise, <c>false</c>.
    /// </value>
    public bool IsValid => fd > 0;

    /// <summary>
    /// Performs an implicit conversion from <see cref="NativeFileHandle"/> to <see cref="System.Int32"/>.
    /// </summary>
    /// <param name="fileHandle">The file handle.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    public static implicit operator int(NativeFileHandle fileHandle)
    {
        // No validity check: after disposal this yields -1, so callers passing it to a syscall get
        // a failing descriptor rather than an exception.
        return fileHandle.fd;
    }

    /// <summary>
    /// Lights disposes the managed resources.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> [disposing].</param>
    public void LightDispose(bool disposing)
    {
        // Zero is treated as invalid too, so descriptor 0 is never closed here.
        if (IsValid)
        {
            Syscall.close(fd);
            // Resetting to -1 makes IsValid false, so a second dispose skips close and the
            // descriptor is closed only once.
            fd = -1;
        }
    }
}
