/*
 * Owns a Unix file descriptor, closing it once on LightDispose and converting implicitly to its
 * int value.
 */
using System;
using GalrozaOne.Aspect;
using Mono.Unix.Native;

namespace GalrozaOne.MacOs.IO.File;

[LightDispose]
public class NativeFileHandle : IDisposable
{
    private int _handle;

    public NativeFileHandle(int fd)
    {
        _handle = fd;
    }

    public bool IsValid => _handle > 0;

    public void LightDispose(bool disposing)
    {
        if (IsValid)
        {
            Syscall.close(_handle);
            // Setting -1 makes IsValid false, so a repeated dispose skips close.
            _handle = -1;
        }
    }

    public static implicit operator int(NativeFileHandle fileHandle) => (fileHandle)._handle;
}
