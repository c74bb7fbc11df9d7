/*
 * Wraps a raw Unix file descriptor, closes it via Mono's close syscall, and converts implicitly to
 * the int descriptor.
 */
using System;
using GalrozaOne.Aspect;

namespace GalrozaOne.MacOs.IO.File;

[LightDispose]
public class NativeFileHandle : IDisposable
{
    private int _fd;

    public NativeFileHandle(int fd)
    {
        _fd = fd;
    }

    /// <summary>
    /// Zero counts as invalid too, so a handle wrapping descriptor 0 is never closed.
    /// </summary>
    public bool IsValid => _fd > 0;

    public void LightDispose(bool disposing)
    {
        if (!IsValid)
            return;
        
        Mono.Unix.Native.Syscall.close(_fd);
        // Marking -1 makes repeated calls skip the close.
        _fd = -1;
    }
    
    public static implicit operator int(NativeFileHandle fileHandle)
        => fileHandle._fd;
}
