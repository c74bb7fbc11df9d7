using GalrozaOne.IO.FS9;
using GalrozaOne.Unix.IO.FS9;
using GalrozaOne.Utility;

/// <summary>
/// Proxy class for regular <see cref="FileSystemInfo"/>
/// </summary>
sealed class FileSystemStat : IStat
{
    // regular file info offer a few details
    private readonly DateTime? _lastWriteTime;
    /// <summary>
    /// The creation and write times are copied once, so later changes on disk are not seen by this
    /// instance.
    /// </summary>
    private readonly DateTime? _creationTime;
    private readonly bool _readOnly;
    /// <summary>
    /// Only files carry a length; for directories every size part is null, and allocated size is
    /// always null here.
    /// </summary>
    private readonly EntrySize _entrySize;

    private readonly EntryVersionType _partialEntryVersionType;
    private readonly EntryVersionAttributes _entryVersionAttributes;


    /// <summary>
    /// Initializes a new instance of the <see cref="FileSystemStat"/> class.
    /// </summary>
    /// <param name="fileSystemInfo">The file system information.</param>
    public FileSystemStat(FileSystemInfo fileSystemInfo)
    {
        _lastWriteTime = fileSystemInfo.LastWriteTimeUtc;
        _creationTime = fileSystemInfo.CreationTimeUtc;
        // Directories never count as read-only, since only FileInfo is tested.
        _readOnly = fileSystemInfo is FileInfo { IsReadOnly: true };
        _entrySize = fileSystemInfo is FileInfo fileInfo
            ? new EntrySize(fileInfo.Length, fileInfo.Length, null)
            : new EntrySize(null, null, null);
        // Type and attributes come from the managed FileAttributes, without any ownership or mode
        // data, so Security is null and IsSymlink is always false.
        _partialEntryVersionType = fileSystemInfo.Attributes.ToEntryVersionType();
        _entryVersionAttributes = fileSystemInfo.Attributes.ToEntryVersionAttributes();
    }

    /// <inheritdoc/>
    public SecurityStat? Security => null;

    /// <summary>
    /// Gets the last write time.
    /// </summary>
    /// <value>The last write time.</value>
    public DateTime? LastWriteTime => _lastWriteTime;

    /// <summary>
    /// Gets the creation time.
    /// </summary>
    /// <value>The creation time.</value>
    public DateTime? CreationTime => _creationTime;

    /// <summary>
    /// Gets a value indicating whether this is a symbolic link.
    /// </summary>
    /// <value><c>true</c> if this instance is symlink; otherwise, <c>false</c>.</value>
    public bool IsSymlink => false;

    /// <summary>
    /// Reports the FileInfo read-only flag captured at construction, not a check for the current
    /// user.
    /// </summary>
    public bool IsReadOnlyFile()
    {
        return _readOnly;
    }

    /// <summary>
    /// Returns the size of the current instance.
    /// </summary>
    /// <value>The size.</value>
    public EntrySize Size => _entrySize;

    /// <summary>
    /// Returns the entry type.
    /// </summary>
    /// <value>The type.</value>
    public EntryVersionType PartialType => _partialEntryVersionType;

    /// <summary>
    /// Returns the entry attributes.
    /// </summary>
    /// <value>The attributes.</value>
    public EntryVersionAttributes Attributes => _entryVersionAttributes;
}
