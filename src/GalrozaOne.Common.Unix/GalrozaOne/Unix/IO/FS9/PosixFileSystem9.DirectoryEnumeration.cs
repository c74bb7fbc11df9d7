/*
 * Part of a POSIX file system that lists mounted drives with their types, walks directory children
 * through opendir and readdir_r, reports an entry's forks, and wraps System.IO.DriveInfo as
 * IDriveInfo. Drive listing and directory walking are lazy iterators, so no system call runs until
 * a caller starts enumerating.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.IO.FS9;
#pragma warning disable CS0618
public abstract partial class PosixFileSystem9 : FileSystem9<PosixEntry>,
    IAuditFileSystem9, ICopyFileSystem9, INotifyFileSystem9, IDriveFileSystem9, INameFileSystem9,
    IAttributesFileSystem9, IOwnerFileSystem9, IChildrenComponentSystem, IEntryForkComponent
{
    #region IDriveFileSystem9

    /// <summary>
    /// Gets the drives (IDriveFileSystem9 has no GetDrives member to implement yet).
    /// </summary>
    /// <returns></returns>
    private IEnumerable<(EntryPath Path, DriveType DriveType)> GetDriveTypes()
    {
        foreach (var (mountPoint, driveInfo) in GetCachedDrives())
        {
            DriveType? driveType;
            // A drive whose type lookup throws is logged and skipped, so one bad mount does not
            // end the listing.
            try
            {
                driveType = GetDriveType(driveInfo);
                Log9.WriteLowDebug($"Found drive “{mountPoint}”");
            }
            catch (Exception e)
            {
                Log9.WriteError($"Error with drive: {e}");
                continue;
            }
            // Drives whose type resolves to null are left out.
            if (driveType is not { } type)
                continue;
            yield return (mountPoint, type);
        }
    }

    #endregion

    #region Directory enumeration

    /// <summary>
    /// Enumerates the children of a directory, skipping "." and "..".
    /// </summary>
    /// <param name="rootEntry">The directory entry.</param>
    /// <param name="factory">Creates an item from each directory record.</param>
    /// <returns></returns>
    private static IEnumerable<T> EnumerateDirectory<T>(PosixEntry rootEntry, DirectoryEntryFactory<T> factory)
    {
        // The using declaration closes the directory handle when iteration finishes or the caller
        // disposes the iterator early.
        using var handle = new DirectoryHandle(Syscall.opendir(rootEntry.LiteralPath));
        if (!handle.IsValid)
        {
            var lastError = Stdlib.GetLastError();
            // A path that is not a directory yields an empty sequence; any other opendir failure
            // throws.
            if (lastError == Errno.ENOTDIR)
                yield break;
            throw ToException(lastError, rootEntry, null);
        }

        // One Dirent is reused for every record, and the factory runs while the handle is still
        // open.
        var dirent = new Dirent();
        var dirFd = Syscall.dirfd((nint)handle);
        // Iteration stops at end of directory (null result) and also, without throwing, when
        // readdir_r returns an error.
        while (Syscall.readdir_r((nint)handle, dirent, out var result) == 0 && result != IntPtr.Zero)
        {
            if (dirent.d_name == "." || dirent.d_name == "..")
                continue;
            yield return factory((nint)handle, dirFd, dirent.d_name, dirent.d_type);
        }
    }

    #endregion

    /// <inheritdoc />
    IEnumerable<EntryForkInformation> IEntryForkComponent.EnumerateForks(AnyPath path, EntryAccess access)
    {
        // Forks come in a fixed order: security, then extra forks, then symlink (only with write
        // access), then main data for non-containers.
        var entry = GetPosixEntry(path, access);
        var securityStat = entry.Security;
        if (securityStat.HasValue)
            yield return new EntryForkInformation(SecurityForkID, null);

        foreach (var fork in EnumerateEntryForks(entry))
            yield return fork;

        if (entry.IsSymlink && access.HasAny(EntryAccess.Write))
            yield return new EntryForkInformation(SymlinkForkID, null);
        if (!entry.IsContainer)
            yield return new EntryForkInformation(EntryForkID.MainData, (ulong?)entry.Size.MainDataForkLength);
    }

    #region Drive Info
    /// <summary>
    /// Each property reads the wrapped drive afresh on every access.
    /// </summary>
    private sealed class DriveInfoAdapter(System.IO.DriveInfo drive) : IDriveInfo
    {
        public bool IsReady => drive.IsReady;
        public long TotalSize => drive.TotalSize;
        public long TotalFreeSpace => drive.TotalFreeSpace;
        public long AvailableFreeSpace => drive.AvailableFreeSpace;
        public string VolumeLabel => drive.VolumeLabel;
        public DriveType DriveType => drive.DriveType;
    }

    #endregion
}
