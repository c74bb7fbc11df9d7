namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// Creates an item from one record of a directory listing.
    /// </summary>
    /// <param name="directoryHandle">The open directory (DIR*).</param>
    /// <param name="dirFd">The descriptor of the open directory.</param>
    /// <param name="name">The entry name (d_name).</param>
    /// <param name="type">The entry type (d_type).</param>
    public delegate T DirectoryEntryFactory<out T>(nint directoryHandle, int dirFd, string name, byte type);
}
