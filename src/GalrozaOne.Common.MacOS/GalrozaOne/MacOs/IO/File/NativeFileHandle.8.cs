/*
 * Wraps a raw Unix file descriptor, closes it with Syscall.close on light disposal, and converts
 * implicitly to its int value.
 */
using System;
using GalrozaOne.Aspect;
using Mono.Unix.Native;

namespace GalrozaOne.MacOs.IO.File;

[LightDispose]
public partial class NativeFileHandle : IDisposable, IAutoDisposable
{
    private int _fd;

    public NativeFileHandle(int fd)
    {
        _fd = fd;
    }

    public bool IsValid => _fd > 0;

    public void LightDispose(bool disposing)
    {
        if (IsValid)
        {
            Syscall.close(_fd);
            // Setting -1 makes a repeated dispose skip the close.
            _fd = -1;
        }
    }

    public static implicit operator int(NativeFileHandle fileHandle) => fileHandle._fd;
}
