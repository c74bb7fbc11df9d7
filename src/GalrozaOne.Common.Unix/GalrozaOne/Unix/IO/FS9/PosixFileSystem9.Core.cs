using System.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Net.Http;
using GalrozaOne.Utility;
using Microsoft.Win32.SafeHandles;
using Mono.Unix;
using Mono.Unix.Native;
using OpenFlags = Mono.Unix.Native.OpenFlags;

namespace GalrozaOne.Unix.IO.FS9;

/// <summary>
/// The members of the POSIX FS9 that its other parts call: the FS9 abstract members, the interface members
/// (joined to the private bodies the other parts hold), path to entry resolution, listing, and file descriptors.
/// </summary>
public abstract partial class PosixFileSystem9
{
    private static readonly string[] supportedProtocols = [EntryPath.FileProtocol];

    /// <summary>The security fork: the mode and ownership of the entry</summary>
    protected static readonly EntryForkID SecurityForkID = EntryForkID.Security;

    /// <summary>The symbolic link fork: the link target</summary>
    protected static readonly EntryForkID SymlinkForkID = new("Symlink", "Posix");

    /// <summary>The attribute fork: the mode of the entry</summary>
    protected static readonly EntryForkID AttributeForkID = new("Attributes", "Posix");

    private ExpiringLazy<IReadOnlyDictionary<EntryPath, IDriveInfo>>? driveCache;
    private EventHandler<IOEventArgs>? changeHandler;
    private EventHandler<IOEventArgs>? ioChangedHandlers;
    private StandardNotifyFileSystem9? notifyFileSystem;
    private readonly IEnumerable<string> entryNames = [];

    /// <summary>
    /// A mounted drive, as <see cref="System.IO.DriveInfo"/> tells it.
    /// </summary>
    public interface IDriveInfo
    {
        bool IsReady { get; }
        long TotalSize { get; }
        long TotalFreeSpace { get; }
        long AvailableFreeSpace { get; }
        string VolumeLabel { get; }
        DriveType DriveType { get; }
    }

    /// <inheritdoc />
    public override IEnumerable<string>? SupportedProtocols => supportedProtocols;

    #region Entries

    /// <summary>
    /// The entry of <paramref name="path"/>: the entry it holds, or a new one whose stat is read when needed.
    /// </summary>
    /// <exception cref="ArgumentException">If the path holds no information</exception>
    protected PosixEntry GetPosixEntry(AnyPath path, EntryAccess access, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = base.GetEntryPath(path);
        return entryPath as PosixEntry ?? new PosixEntry(entryPath, null, null, null);
    }

    private PosixEntry GetEntryPath(AnyPath path, EntryAccess access) => GetPosixEntry(path, access);

    private PosixEntry GetEntry(AnyPath path) => GetPosixEntry(path, EntryAccess.Read);

    /// <summary>
    /// The entry of <paramref name="path"/> when it exists, otherwise null.
    /// </summary>
    private PosixEntry? TryGetEntry(AnyPath path)
    {
        var entry = FindEntry(path);
        if (entry is null)
            return null;
        return entry.Exists() ? entry : null;
    }

    private PosixEntry? TryGetEntryPath(AnyPath path, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
        => TryGetEntry(path);

    /// <summary>
    /// The entry of <paramref name="path"/>, with its stat read.
    /// </summary>
    /// <exception cref="FileSystem9EntryNotFoundException">When the entry does not exist</exception>
    private PosixEntry GetStat(AnyPath path)
    {
        var entry = GetEntry(path);
        entry.CheckExists();
        return entry;
    }

    private static string ToLiteralPath(EntryPath entryPath) => entryPath.ToUnix() ?? "/";

    private static string ToPath(EntryPath entryPath) => ToLiteralPath(entryPath);

    /// <summary>
    /// Creates the directory and its missing parents.
    /// </summary>
    private static void CreateTree(EntryPath? path)
    {
        if (path is null || path.Length <= 2)
            return;
        CreateDirectory(path);
    }

    /// <summary>
    /// Runs <paramref name="action"/>, with the errors of the local file system told as FS9 errors of <paramref name="entryPath"/>.
    /// </summary>
    private static void Access(Action action, EntryPath entryPath)
    {
        try
        {
            action();
        }
        catch (FileNotFoundException e)
        {
            throw new FileSystem9EntryNotFoundException(e.Message, entryPath, e);
        }
        catch (DirectoryNotFoundException e)
        {
            throw new FileSystem9EntryNotFoundException(e.Message, entryPath, e);
        }
    }

    /// <summary>
    /// Runs a POSIX call; a failure (-1) is thrown as the error of <paramref name="entryPath"/>.
    /// </summary>
    private static void Access(Func<int> call, EntryPath entryPath)
    {
        if (call() != 0)
            throw ToException(Stdlib.GetLastError(), entryPath);
    }

    /// <summary>
    /// The exception for a POSIX error on <paramref name="entryPath"/>.
    /// </summary>
    protected internal static Exception ToException(Errno errno, EntryPath entryPath, Exception? innerException = null)
    {
        var message = $"{UnixMarshal.GetErrorDescription(errno)} ({errno}): {entryPath.ToUnix()}";
        return errno switch
        {
            Errno.ENOENT or Errno.ENOTDIR => new FileSystem9EntryNotFoundException(message, entryPath, innerException),
            Errno.EEXIST => new FileSystem9EntryAlreadyExistsException(message, entryPath),
            Errno.EACCES or Errno.EPERM => new UnauthorizedAccessException(message, innerException),
            _ => new IOException(message, innerException),
        };
    }

    #endregion

    #region Children

    /// <summary>
    /// Makes the entry of one directory record: its type comes from the listing (d_type), its stat is read when needed.
    /// </summary>
    protected virtual PosixEntry ToPosixEntry(int dirfd, PosixEntry parentEntry, string d_name, byte d_type)
        => CreateEntry(dirfd, parentEntry, d_name, d_type);

    private const byte DT_UNKNOWN = 0;
    private const byte DT_DIR = 4;
    private const byte DT_LNK = 10;

    /// <summary>
    /// Whether the record is a directory; null when the listing does not tell (DT_UNKNOWN).
    /// </summary>
    private static bool? IsDirectoryType(byte type) => type == DT_UNKNOWN ? null : type == DT_DIR;

    /// <summary>
    /// Whether the record is a symbolic link; null when the listing does not tell (DT_UNKNOWN).
    /// </summary>
    private static bool? IsSymbolicLinkType(byte type) => type == DT_UNKNOWN ? null : type == DT_LNK;

    /// <summary>
    /// The children of a directory; none for a file.
    /// </summary>
    private IEnumerable<PosixEntry> GetChildren(AnyPath path, out PosixEntry parent, EntryAccess access)
    {
        var entry = GetPosixEntry(path, access);
        parent = entry;
        return EnumerateDirectory(entry, (_, dirFd, name, type) => ToPosixEntry(dirFd, entry, name, type));
    }

    private IEnumerable<(PosixEntry Entry, IStat? Stat)> GetChildAndStatus(AnyPath path, out PosixEntry parent, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
        => GetChildren(path, out parent, access).Select(e => (e, e.Stat));

    /// <inheritdoc />
    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => EnumerateEntryChildren(path, access, transactionSource, identitySource);

    private IEnumerable<PosixEntry> GetEntries(EntryPath entryPath) => GetChildren(entryPath, out _, EntryAccess.Enumerate);

    #endregion

    #region Delete

    private static int DeleteFile(EntryPath entryPath) => Syscall.unlink(ToPath(entryPath));

    private static int DeleteDirectory(EntryPath entryPath) => Syscall.rmdir(ToPath(entryPath));

    /// <summary>
    /// Deletes a directory and all it holds (as called for each subdirectory of a recursive delete).
    /// </summary>
    private int Delete(EntryPath entryPath)
    {
        Delete(entryPath, null, EntryAccess.Delete, true);
        return 0;
    }

    #endregion

    #region Open, create

    /// <summary>
    /// The open(2) flags for an access.
    /// </summary>
    private static OpenFlags GetOpenFlags(EntryAccess access, bool create)
    {
        var flags = access.HasAny(EntryAccess.Write) ? OpenFlags.O_RDWR : OpenFlags.O_RDONLY;
        if (create)
            flags |= OpenFlags.O_CREAT | OpenFlags.O_TRUNC;
        return flags | OpenFlags.O_CLOEXEC;
    }

    /// <summary>
    /// Opens the file; errors are thrown as the .NET exceptions that <see cref="File.Open(string, FileMode)"/> gives.
    /// </summary>
    private static int OpenFileDescriptor(PosixEntry entry, OpenFlags flags)
    {
        var fd = Syscall.open(entry.LiteralPath, flags, FilePermissions.DEFFILEMODE);
        var errno = Stdlib.GetLastError();
        if (fd >= 0)
        {
            // A directory opens read-only on POSIX, but has no content: it is refused as Win32 does (EISDIR)
            if (Syscall.fstat(fd, out var stat) != 0 || (stat.st_mode & FilePermissions.S_IFMT) != FilePermissions.S_IFDIR)
                return fd;
            Syscall.close(fd);
            errno = Errno.EISDIR;
        }
        var message = $"{UnixMarshal.GetErrorDescription(errno)}: {entry.LiteralPath}";
        throw errno switch
        {
            Errno.EACCES or Errno.EPERM or Errno.EISDIR => new UnauthorizedAccessException(message),
            Errno.ENOENT or Errno.ENOTDIR => new FileSystem9EntryNotFoundException(message, entry),
            Errno.ENAMETOOLONG => new PathTooLongException(message),
            _ => new IOException(message),
        };
    }

    /// <inheritdoc />
    public override EntryStream? Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => OpenEntryStream(path, version, access, transactionSource, identitySource);

    /// <inheritdoc />
    protected override EntryStream? OpenNonMainDataFork(AnyPath path, EntryForkID forkID, DateTime? version, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
        => OpenFork(path, forkID, version, access, transactionSource, identitySource);

    /// <summary>
    /// Opens a file for reading and writing, or returns null (the file then opens as usual).
    /// </summary>
    private EntryStream TryOpenFile(EntryPath path, EntryAccess access)
        => OpenEntryStream(path, null, access, null, null);

    /// <inheritdoc />
    public override EntryStream? Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
    {
        var entry = GetPosixEntry(path, access, transactionSource, identitySource);
        if (type.IsContainer())
        {
            // A directory has no content: its stream is empty, as Open gives it
            CreateDirectory(entry);
            return new EntryStream(Stream.Null, entry, entry.Version, EntryForkID.MainData, null, null);
        }
        CreateTree(entry.GetParent());
        var fileDescriptor = OpenFileDescriptor(entry, GetOpenFlags(access | EntryAccess.Write, true));
        var stream = new PosixFileStream(this, fileDescriptor, access | EntryAccess.Write, entry, EntryForkID.MainData, MimeType.FromFileName(entry.LiteralPath), null);
        // The requested version is the last write time the file is given once written.
        if (version.HasValue)
            SetTimestamps(stream, version, attributes, EntryVersionAttributes.None, null, version, transactionSource, identitySource);
        return stream;
    }

    private EntryStream? OpenSecurityFork(EntryForkID forkId, PosixEntry entry)
    {
        var security = entry.Security ?? throw new FileSystem9EntryNotFoundException("Entry does not exist", entry);
        var text = $"{security.UserId}:{security.GroupId}:{System.Convert.ToString((uint)security.Permissions & 0xFFF, 8)}";
        return new EntryStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text), false), entry, entry.Version, SecurityForkID, null, null);
    }

    private EntryStream? OpenAttributeFork(EntryForkID forkId, PosixEntry entry)
    {
        var security = entry.Security ?? throw new FileSystem9EntryNotFoundException("Entry does not exist", entry);
        var text = System.Convert.ToString((uint)security.Permissions & 0xFFF, 8);
        return new EntryStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text), false), entry, entry.Version, AttributeForkID, null, null);
    }

    /// <summary>
    /// A POSIX entry has no attribute indicator forks: null lets the base handle the fork.
    /// </summary>
    private EntryStream? OpenAttributeIndicatorFork(EntryForkID forkId, PosixEntry entry) => null;

    #endregion

    #region Copy, move

    /// <summary>
    /// Copies within this file system: fast copy where it applies, false otherwise (the caller then copies the data).
    /// </summary>
    private bool TryCopy(PosixEntry source, PosixEntry target, EntryCopyOptions options, FileSystem9CopyCallback callback, TransactionSource? transactionSource, IdentitySource? identitySource)
        => CopyEntry(source, [null], target, options, callback, transactionSource, identitySource);

    /// <summary>
    /// Copy callback that lets the copy go on.
    /// </summary>
    private static bool DefaultCallback(FileSystem9CopyStatus status) => true;

    #endregion

    #region Notifications, audit

    private INotifyFileSystem9 GetNotifyFileSystem() => notifyFileSystem ??= new StandardNotifyFileSystem9(this, ToLiteralPath);

    /// <inheritdoc />
    public bool Listen(AnyPath anyPath, bool recursive, bool useQueue = true) => StartListening(anyPath, recursive, useQueue);

    /// <inheritdoc />
    public void PauseListen() => PauseNotifications();

    /// <inheritdoc />
    public void ResumeListen() => ResumeNotifications();

    /// <inheritdoc />
    public bool StopListen(AnyPath anyPath) => StopListenPath(anyPath);

    /// <inheritdoc />
    public void StopListen() => StopListenAll();

    /// <inheritdoc />
    public event EventHandler<IOEventArgs> DataWritten
    {
        add => AddIoCompletedHandler(value);
        remove => RemoveIoCompletedHandler(value);
    }

    /// <inheritdoc />
    public event EventHandler<IOEventArgs> DataRead
    {
        add => AddIoChangedHandler(value);
        remove => RemoveIoChangedHandler(value);
    }

    /// <inheritdoc />
    public void OnDataWrittenWithHandler(IOEventArgs args) => RaiseIOEvent(args);

    #endregion

    /// <inheritdoc />
    public void SetVersionAttributes(AnyPath path, DateTime? version = null, EntryVersionAttributes removeAttributes = EntryVersionAttributes.None, EntryVersionAttributes setAttributes = EntryVersionAttributes.None, DateTime? lastWriteTime = null, DateTime? creationTime = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        // POSIX has no settable creation time; the access time is left as it is.
        => SetTimestamps(path, version, setAttributes, removeAttributes, null, lastWriteTime, transactionSource, identitySource);

    /// <summary>
    /// The nanoseconds that leave a time as it is (UTIME_OMIT): Linux's value; a platform with another sets its own.
    /// </summary>
    protected static long UtimeOmit = (1L << 30) - 2;

    /// <summary>
    /// Access and modification times to set on an entry, now or when its stream is closed.
    /// </summary>
    private sealed class TimesState
    {
        public DateTime? accessTime;
        public DateTime? modifyTime;
        public PosixEntry entry;

        public void ApplyTimes()
        {
            var times = new[] { ToTimespec(accessTime), ToTimespec(modifyTime) };
            if (Syscall.utimensat(-100 /* AT_FDCWD */, entry.LiteralPath, times, AtFlags.AT_SYMLINK_NOFOLLOW) != 0)
                throw ToException(Stdlib.GetLastError(), entry);
        }

        public void OnDisposed(object? sender, EventArgs e) => ApplyTimes();

        private static Timespec ToTimespec(DateTime? dateTime)
        {
            // UTIME_OMIT leaves the time as it is
            if (!dateTime.HasValue)
                return new Timespec { tv_sec = 0, tv_nsec = UtimeOmit };
            var ticks = dateTime.Value.ToUniversalTime().Ticks - DateTime.UnixEpoch.Ticks;
            return new Timespec { tv_sec = ticks / TimeSpan.TicksPerSecond, tv_nsec = ticks % TimeSpan.TicksPerSecond * TimeSpan.NanosecondsPerTick };
        }
    }
}

public abstract partial class PosixFileSystem9
{
    /// <summary>
    /// The callbacks that the other parts hand to LINQ and to <see cref="ThrowUnlessErrnoAllowed{TEntry}"/>.
    /// </summary>
    private sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new();

        public uint GetPrecedence(EntryForkInformation fork) => fork.Precedence;

        public int GetLength(EntryPath entryPath) => entryPath.Length;

        public EntryPath ToDrivePath(System.IO.DriveInfo drive) => EntryPath.FromUnix(drive.Name);

        public IDriveInfo CreateDriveInfo(System.IO.DriveInfo drive) => new DriveInfoAdapter(drive);

        public int RemoveDirectory(EntryPath entryPath) => Syscall.rmdir(ToPath(entryPath));

        public int UnlinkEntry(EntryPath entryPath) => Syscall.unlink(ToPath(entryPath));
    }

    /// <summary>
    /// Keeps the drives that hold <see cref="Path"/>.
    /// </summary>
    private sealed class AncestorFilter
    {
        public EntryPath Path;
        public EntryPathComparer Comparer;

        public bool IsSameOrAncestor(EntryPath drive) => Comparer.IsSameOrAncestorOf(drive, Path);
    }
}
