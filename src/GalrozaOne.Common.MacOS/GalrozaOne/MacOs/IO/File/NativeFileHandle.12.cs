/*
 * Wraps a raw Unix file descriptor, closing it through Mono's Syscall.close on dispose and handing
 * out the number via an implicit int conversion.
 */
using GalrozaOne.Aspect;
using Mono.Unix.Native;
using System;

namespace GalrozaOne.MacOs.IO.File;

/// <summary>
/// Native File Handle
/// </summary>
[LightDispose]
public class NativeFileHandle : IDisposable
{
    private int fd;

    public NativeFileHandle(int fd)
    {
        this.fd = fd;
    }

    public bool IsValid => fd > 0;

    public void LightDispose(bool disposing)
    {
        if (IsValid)
        {
            Syscall.close(fd);
            // Setting -1 makes later dispose calls skip the close, so the descriptor is closed at
            // most once.
            fd = -1;
        }
    }

    public static implicit operator int(NativeFileHandle fileHandle) => fileHandle.fd;
}
