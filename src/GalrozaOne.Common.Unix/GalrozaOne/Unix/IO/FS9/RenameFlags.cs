using System.Runtime.InteropServices;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// Flags of renameat2 (linux/fs.h).
    /// </summary>
    [Flags]
    public enum RenameFlags : uint
    {
        /// <summary>Plain rename</summary>
        None = 0,
        /// <summary>Fails with EEXIST when the target exists</summary>
        RENAME_NOREPLACE = 1,
        /// <summary>Swaps source and target, which must both exist</summary>
        RENAME_EXCHANGE = 2,
    }

    /// <summary>
    /// renameat2, which Mono.Posix does not carry.
    /// </summary>
    internal static class RenameSyscall
    {
        private const int AT_FDCWD = -100;

        [DllImport("libc", SetLastError = true, EntryPoint = "renameat2")]
        private static extern int renameat2(int olddirfd, string oldpath, int newdirfd, string newpath, RenameFlags flags);

        /// <summary>
        /// Renames <paramref name="source"/> to <paramref name="target"/> (paths from the current directory).
        /// </summary>
        /// <returns>0 on success, or the errno of the failure</returns>
        public static Errno Rename(string source, string target, RenameFlags flags)
        {
            if (renameat2(AT_FDCWD, source, AT_FDCWD, target, flags) == 0)
                return 0;
            return NativeConvert.ToErrno(Marshal.GetLastWin32Error());
        }
    }
}
