/*
 * Wraps a raw POSIX file descriptor, closes it on dispose, and converts implicitly to int for
 * syscalls.
 */
using GalrozaOne.Aspect;
using Mono.Unix.Native;

namespace GalrozaOne.MacOs.IO.File;

[LightDispose]
public class NativeFileHandle(int fd) : IAutoDisposable
{
    public bool IsValid
    {
        // Descriptor 0 also counts as invalid here, so it is never closed.
        get { return fd > 0; }
    }

    public void LightDispose(bool disposing)
    {
        if (!IsValid) return;
        Syscall.close(fd);
        // Setting -1 makes IsValid false, so a second dispose skips close.
        fd = -1;
    }

    public static implicit operator int(NativeFileHandle fileHandle) =>  fileHandle.fd;
}
