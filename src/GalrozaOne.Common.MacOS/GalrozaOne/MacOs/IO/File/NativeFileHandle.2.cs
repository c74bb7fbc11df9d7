using GalrozaOne.Aspect;

namespace GalrozaOne.MacOs.IO.File;

/// <summary>
/// File handle; is an Object, so must be disposed
/// </summary>
/// <seealso cref="IDisposable" />
[GalrozaOne.Aspect.LightDispose]
public class NativeFileHandle : IDisposable, IAutoDisposable
{
    /// <summary>
    /// Holds the descriptor until disposal; -1 after closing, so IsValid turns false and a second
    /// dispose does nothing.
    /// </summary>
    private int _fd;

    /// <summary>
    /// Initializes a new instance of the <see cref="NativeFileHandle"/> class.
    /// </summary>
    /// <param name="fd">The fd.</param>
    public NativeFileHandle(int fd)
    {
        _fd = fd;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid.
    /// </summary>
    public bool IsValid => _fd > 0;

    /// <summary>
    /// Comes when disposing has been detected
    /// </summary>
    /// <param name="disposing"></param>
    public void LightDispose(bool disposing)
    {
        // Descriptor 0 also counts as invalid here, so a handle wrapping 0 is never closed.
        if (IsValid)
        {
            Mono.Unix.Native.Syscall.close(_fd);
            // Reset after close so the descriptor is closed only once and the int conversion then
            // yields -1.
            _fd = -1;
        }
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="NativeFileHandle"/> to <see cref="System.Int32"/>.
    /// </summary>
    /// <param name="fileHandle">The file handle.</param>
    /// <returns>The result of the conversion.</returns>
    public static implicit operator int(NativeFileHandle fileHandle) => fileHandle._fd;
}
