/*
 * Wraps a raw Unix file descriptor, closes it through Syscall.close, and converts implicitly to
 * its int value.
 */
using System;
using GalrozaOne.Aspect;
using Mono.Unix.Native;

namespace GalrozaOne.MacOs.IO.File;

[LightDispose]
public class NativeFileHandle : IDisposable
{
    private int _fileHandle;

    public NativeFileHandle(int fd)
    {
        _fileHandle = fd;
    }

    /// <summary>
    /// Zero and negative descriptors both count as invalid.
    /// </summary>
    public bool IsValid => _fileHandle > 0;

    public void LightDispose(bool disposing)
    {
        if (IsValid)
        {
            Syscall.close(_fileHandle);
            // With -1 stored, IsValid is false, so a repeated dispose skips close.
            _fileHandle = -1;
        }
    }

    public static implicit operator int(NativeFileHandle fileHandle) => fileHandle._fileHandle;
}
