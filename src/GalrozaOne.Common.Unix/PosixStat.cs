using GalrozaOne.IO.FS9;
using GalrozaOne.Unix.IO.FS9;
using GalrozaOne.Unix.Utility;
using GalrozaOne.Utility;
using Mono.Unix.Native;

/// <summary>
/// Uses system <see cref="Stat"/> to expose required information.
/// </summary>
struct PosixStat : IStat
{
    private FilePermissions _permissions;
    private uint _userId;
    private uint _groupId;
    private long _size;
    private long _blockSize;
    private long _blocks;
    private long _lastWriteSeconds;
    private long _creationSeconds;
    private long _lastWriteNanoseconds;
    private long _creationNanoseconds;

    /// <summary>
    /// Seconds and nanoseconds are kept as separate fields so the struct stays plain data, and the
    /// Timespec is only rebuilt when a time is read.
    /// </summary>
    private Timespec GetLastWriteTime()
    {
        return new Timespec
        {
            tv_sec = _lastWriteSeconds,
            tv_nsec = _lastWriteNanoseconds
        };
    }

    private Timespec GetCreationTime()
    {
        return new Timespec
        {
            tv_sec = _creationSeconds,
            tv_nsec = _creationNanoseconds
        };
    }

    /// <summary>
    /// The group id is stored unsigned but exposed as int, so unchecked keeps a group id above
    /// int.MaxValue from throwing and wraps it to a negative value instead.
    /// </summary>
    public SecurityStat? Security => new SecurityStat
    {
        Permissions = _permissions,
        GroupId = unchecked((int)_groupId),
        UserId = _userId,
    };

    /// <inheritdoc />
    public DateTime? LastWriteTime => GetLastWriteTime().ToSafeDateTime();

    /// <inheritdoc />
    public DateTime? CreationTime => GetCreationTime().ToSafeDateTime();

    /// <inheritdoc />
    public bool IsSymlink => (_permissions & FilePermissions.S_IFMT) == FilePermissions.S_IFLNK;

    /// <summary>
    /// Picks the read and write bits of the class the current process falls into: owner if the real
    /// uid matches, else group if the effective gid matches, else others. Only the first matching
    /// class is used, as in POSIX permission checks.
    /// </summary>
    private (FilePermissions R, FilePermissions W) RW
    {
        get
        {
            if (_userId == Syscall.getuid()) return (FilePermissions.S_IRUSR, FilePermissions.S_IWUSR);
            if (_groupId == Syscall.getegid()) return (FilePermissions.S_IRGRP, FilePermissions.S_IWGRP);
            return (FilePermissions.S_IROTH, FilePermissions.S_IWOTH);
        }
    }

    /// <summary>
    /// Indicates whether the entry is readable but not writable for the current user.
    /// </summary>
    public bool IsReadOnlyFile()
    {
        var (r, w) = RW;
        // True only when the read bit of that class is set and its write bit is not, so an entry
        // with neither bit gives false.
        return _permissions.HasAny(r) && !_permissions.HasAny(w);
    }

    /// <summary>
    /// Returns the size of the current instance.
    /// </summary>
    /// <value>The size.</value>
    public EntrySize Size => new(_size, _size, 512L * _blocks);


    /// <summary>
    /// Returns the entry type.
    /// </summary>
    /// <value>The type.</value>
    public EntryVersionType PartialType => _permissions.ToPartialEntryVersionType();

    /// <summary>
    /// Returns the entry attributes.
    /// </summary>
    /// <value>The attributes.</value>
    public EntryVersionAttributes Attributes
    {
        get
        {
            var attributes = _permissions.ToEntryVersionAttributes();
            // Read-only here is judged for the current user, not only from the mode bits, so the
            // same entry can report differently under another account.
            if (IsReadOnlyFile()) attributes |= EntryVersionAttributes.ReadOnly;
            return attributes;
        }
    }

    /// <summary>
    /// Creates an instance from the system <see cref="Stat" />.
    /// </summary>
    public static PosixStat FromStat(Stat stat)
    {
        // st_ctime is the status change time, so the value stored as creation time changes on
        // chmod or chown as well as on writes.
        return new PosixStat
        {
            _permissions = stat.st_mode,
            _userId = stat.st_uid,
            _groupId = stat.st_gid,
            _size = stat.st_size,
            _blockSize = stat.st_blksize,
            _blocks = stat.st_blocks,
            _lastWriteSeconds = stat.st_mtime,
            _creationSeconds = stat.st_ctime,
            _lastWriteNanoseconds = stat.st_mtime_nsec,
            _creationNanoseconds = stat.st_ctime_nsec
        };
    }
}
