/*
 * Binds the libc statx call, which fills a Statx passed by reference.
 */
using System.Runtime.InteropServices;

namespace GalrozaOne.Linux.IO.FS9.Native;

public static class Syscall
{
    [DllImport("libc", SetLastError = true)]
    public static extern int statx(int dirfd, string pathname, StatxFlags flags, StatxMask mask, ref Statx statxbuf);
}
