/*
 * Owns a Unix file descriptor and closes it with Syscall.close on dispose, while the implicit int
 * conversion passes the raw descriptor to native calls.
 */
using System;
using GalrozaOne.Aspect;
using Mono.Unix.Native;

namespace GalrozaOne.MacOs.IO.File;

[LightDispose]
public class NativeFileHandle : IDisposable
{
    private int _fd;

    public NativeFileHandle(int fd)
    {
        _fd = fd;
    }

    public bool IsValid => _fd > 0;

    /// <inheritdoc />
    public void LightDispose(bool disposing)
    {
        if (IsValid)
        {
            Syscall.close(_fd);
            // Setting -1 makes any later disposal skip the close.
            _fd = -1;
        }
    }

    public static implicit operator int(NativeFileHandle fileHandle) => fileHandle._fd;
}
