/*
 * Flag values passed as the flags argument of the statx call.
 */
namespace GalrozaOne.Linux.IO.FS9.Native;

[Flags]
public enum StatxFlags : uint
{
    AT_EMPTY_PATH = 0x1000,
    AT_NO_AUTOMOUNT = 0x800,
    AT_SYMLINK_NOFOLLOW = 0x100,
}
