using Mono.Unix.Native;

namespace GalrozaOne.Linux.IO.FS9.Native;

/// <summary>
/// Must match the kernel statx buffer exactly; the offsets in comments are the byte positions the
/// native call fills, so field order and sizes must not change.
/// </summary>
public struct Statx
{
    // Free-form bitmask (STATX_ values)
    public UInt32 stx_mask; // [0x00]

    // Optimal file I/O block size
    public uint stx_blksize; // [0x04]

    // File attributes
    public ulong stx_attributes; // [0x08]

    // Hard link count
    public uint stx_nlink; // [0x10]

    // User owner ID
    public uint stx_uid; // [0x14]

    // Group owner ID
    public uint stx_gid; // [0x18]

    // File type and mode
    public ushort stx_mode; // [0x1C]

    // Inode number
    public ulong stx_ino; // [0x20]

    // File size
    public ulong stx_size; // [0x28]

    // Allocated blocks  
    public ulong stx_blocks; // [0x30]

    // Mask for available attributes
    public ulong stx_attributes_mask; // [0x38]

    // File timestamps

    public Timespec stx_atime; // [0x40]

    /// <summary>
    /// Creation time; filled only when STATX_BTIME is requested and the filesystem supports it.
    /// </summary>
    public Timespec stx_btime; // [0x50]

    public Timespec stx_ctime; // [0x60]

    public Timespec stx_mtime; // [0x70]

    // Device ID for special files
    public uint stx_rdev_major; // [0x80]
    /// <summary>
    /// Device numbers come split into major and minor parts, not as one dev_t.
    /// </summary>
    public uint stx_rdev_minor; // [0x84]

    // Device ID for the filesystem
    public uint stx_dev_major; // [0x88]
    public uint stx_dev_minor; // [0x8C]

    // Reserved space
    private ulong reserved00;
    /// <summary>
    /// Trailing reserved space pads the struct to the full native buffer size so the call does not
    /// write past it.
    /// </summary>
    private uint reserved01;
    private uint reserved02;
    private ulong reserved03;
    private uint reserved04;
    private uint reserved05;
    private uint reserved06;
    private uint reserved07;
    private ulong reserved08;
    private ulong reserved09;
    private ulong reserved10;
    private ulong reserved11;
    private ulong reserved12;
    private ulong reserved13;
    private ulong reserved14;
    private ulong reserved15;
    private ulong reserved16;
    private ulong reserved17;
    private ulong reserved18;
    private ulong reserved19;
    private ulong reserved20;
    private ulong reserved21;
    private ulong reserved22;
    private ulong reserved23;
}
