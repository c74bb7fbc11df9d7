using Mono.Unix.Native;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// Ownership and mode of a POSIX entry, as read by its stat.
    /// </summary>
    public struct SecurityStat
    {
        /// <summary>
        /// The mode (type and permission bits).
        /// </summary>
        public FilePermissions Permissions { get; set; }

        /// <summary>
        /// The owner group ID.
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// The owner user ID.
        /// </summary>
        public uint UserId { get; set; }
    }
}
