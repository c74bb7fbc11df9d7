namespace GalrozaOne.Linux.IO.FS9.Native;

/// <summary>
/// Bits requested and reported in stx_mask; fields whose bit is not set back in stx_mask are not
/// valid.
/// </summary>
[Flags]
public enum StatxMask : uint
{
    /// <summary>
    /// Want stx_mode & S_IFMT (file type)
    /// </summary>
    STATX_TYPE = 0x00000001U,

    /// <summary>
    /// Want stx_mode & ~S_IFMT (all but file type)
    /// </summary>
    STATX_MODE = 0x00000002U,

    /// <summary>
    /// Want stx_nlink
    /// </summary>
    STATX_NLINK = 0x00000004U,

    /// <summary>
    /// Want stx_uid
    /// </summary>
    STATX_UID = 0x00000008U,

    /// <summary>
    /// Want stx_gid
    /// </summary>
    STATX_GID = 0x00000010U,

    /// <summary>
    /// Want stx_atime
    /// </summary>
    STATX_ATIME = 0x00000020U,

    /// <summary>
    /// Want stx_mtime
    /// </summary>
    STATX_MTIME = 0x00000040U,

    /// <summary>
    /// Want stx_ctime
    /// </summary>
    STATX_CTIME = 0x00000080U,

    /// <summary>
    /// Want stx_ino
    /// </summary>
    STATX_INO = 0x00000100U,

    /// <summary>
    /// Want stx_size
    /// </summary>
    STATX_SIZE = 0x00000200U,

    /// <summary>
    /// Want stx_blocks
    /// </summary>
    STATX_BLOCKS = 0x00000400U,

    /// <summary>
    /// All basic stats except BTIME
    /// </summary>
    STATX_BASIC_STATS = 0x000007ffU,

    /// <summary>
    /// Want stx_btime
    /// </summary>
    STATX_BTIME = 0x00000800U,

    /// <summary>
    /// All fields
    /// </summary>
    STATX_ALL = 0x00000fffU,
}
