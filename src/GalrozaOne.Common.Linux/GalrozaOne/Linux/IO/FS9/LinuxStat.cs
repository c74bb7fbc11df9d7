using GalrozaOne.IO.FS9;
using GalrozaOne.Linux.IO.FS9.Native;
using GalrozaOne.Unix.IO.FS9;
using GalrozaOne.Unix.Utility;
using Mono.Unix.Native;

namespace GalrozaOne.Linux.IO.FS9
{
    /// <summary>
    /// The stat of an entry as statx(2) gives it (mode, owner, group, times, size and blocks).
    /// </summary>
    public sealed class LinuxStat : IStat
    {
        private readonly FilePermissions permissions;
        private readonly uint userId;
        private readonly uint groupId;
        private readonly long size;
        private readonly long blocks;
        private readonly Timespec lastWriteTime;
        private readonly Timespec changeTime;

        /// <summary>
        /// Copies the fields of <paramref name="statx"/>.
        /// </summary>
        public LinuxStat(ref Statx statx)
        {
            permissions = (FilePermissions)statx.stx_mode;
            userId = statx.stx_uid;
            groupId = statx.stx_gid;
            size = (long)statx.stx_size;
            blocks = (long)statx.stx_blocks;
            lastWriteTime = statx.stx_mtime;
            changeTime = statx.stx_ctime;
        }

        public SecurityStat? Security => new SecurityStat { Permissions = permissions, GroupId = unchecked((int)groupId), UserId = userId };

        public DateTime? LastWriteTime => lastWriteTime.ToSafeDateTime();

        /// <summary>
        /// The status change time, as the POSIX stat gives it (see PosixStat).
        /// </summary>
        public DateTime? CreationTime => changeTime.ToSafeDateTime();

        public bool IsSymlink => (permissions & FilePermissions.S_IFMT) == FilePermissions.S_IFLNK;

        /// <summary>
        /// statx counts blocks of 512 bytes.
        /// </summary>
        public EntrySize Size => new(size, size, blocks * 512);

        public EntryVersionType PartialType => permissions.ToPartialEntryVersionType();

        public EntryVersionAttributes Attributes => permissions.ToEntryVersionAttributes();
    }
}
