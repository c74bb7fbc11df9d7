/*
 * Wraps a Unix file descriptor, closes it through Mono.Unix in LightDispose, and converts
 * implicitly to the raw int.
 */
using System;
using GalrozaOne.Aspect;

namespace GalrozaOne.MacOs.IO.File;

[LightDispose]
public class NativeFileHandle : IDisposable
{
    private int Handle;

    public NativeFileHandle(int fd)
    {
        Handle = fd;
    }

    /// <summary>
    /// Only positive descriptors count as valid, so 0 is never closed.
    /// </summary>
    public bool IsValid => Handle > 0;

    public void LightDispose(bool disposing)
    {
        if (IsValid)
        {
            Mono.Unix.Native.Syscall.close(Handle);
            // Setting -1 makes a repeat call a no-op instead of a second close.
            Handle = -1;
        }
    }

    public static implicit operator int (NativeFileHandle fileHandle) => fileHandle.Handle;
}
