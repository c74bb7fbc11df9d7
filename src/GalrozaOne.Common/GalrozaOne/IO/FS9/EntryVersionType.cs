namespace GalrozaOne.IO.FS9;

/// <summary>
/// Type of entry
/// </summary>
public enum EntryVersionType
{
    /// <summary>
    /// File is 0, the default; values follow declaration order.
    /// </summary>
    File,
    Directory,
    FileSymlink,
    DirectorySymlink,
    MountPoint,
    Fifo,
    Socket,
    BlockDevice,
    CharacterDevice,
    Volume,
    Drive,
    /// <summary>
    /// An entry with no folder or file of its own that holds others (a cloud mailbox's root): a drive by another name
    /// </summary>
    Placeholder = Drive,
}
