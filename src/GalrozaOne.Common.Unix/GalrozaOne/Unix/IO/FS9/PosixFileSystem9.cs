using Mono.Unix.Native;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using GalrozaOne.Aspect;
using GalrozaOne.Diagnostic;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Utility;

using Stat = Mono.Unix.Native.Stat;
using Timeout = GalrozaOne.Aspect.Timeout;

namespace GalrozaOne.Unix.IO.FS9
{
    using GalrozaOne.IO.FS9.Security;
    using System;

    /// <summary>
    /// Unix (probably) filesystem
    /// </summary>
    /// <seealso cref="GalrozaOne.IO.FS9.FileSystem9{GalrozaOne.Unix.IO.FS9.PosixEntry}" />
    /// <seealso cref="IAuditFileSystem9" />
    /// <seealso cref="ICopyFileSystem9" />
    /// <seealso cref="INotifyFileSystem9" />
    /// <seealso cref="IDriveFileSystem9" />
    /// <seealso cref="INameFileSystem9" />
    /// <seealso cref="IAttributesFileSystem9" />
    /// <seealso cref="IOwnerFileSystem9" />
    public abstract partial class PosixFileSystem9 : FileSystem9<PosixEntry>,
        IAuditFileSystem9, ICopyFileSystem9, INotifyFileSystem9, IDriveFileSystem9,
        INameFileSystem9, IAttributesFileSystem9,
        IOwnerFileSystem9, IChildrenComponentSystem
    {
        /// <inheritdoc />
        public override IEnumerable<(EntryPath EntryPath, ImmutableArray<EntryVersionInformation> Versions)> GetChildrenAndVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Each child's versions are read from its entry path. The status returned alongside
            // each child is ignored.
            foreach (var (entryPath, _) in GetChildAndStatus(path, out _, access, transactionSource, identitySource))
                yield return (entryPath, entryPath.GetVersionInformations());
        }

        /// <inheritdoc />
        public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var entryPath = TryGetEntryPath(path, access, transactionSource, identitySource);
            return entryPath?.GetVersionInformations();
        }

        /// <inheritdoc />
        public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            return EnumerateForks(path, access);
        }

        /// <summary>
        /// Gets the forks.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access">The access.</param>
        /// <returns>Path forks</returns>
        private IEnumerable<EntryForkInformation> EnumerateForks(AnyPath path, EntryAccess access)
        {
            // The version argument of GetForks is not used: an entry has only its current forks.
            return ((IEntryForkComponent)this).EnumerateForks(path, access);
        }

        /// <summary>
        /// Gets the forks.
        /// </summary>
        /// <param name="posixEntry">The owner.</param>
        /// <returns>
        /// Path forks
        /// </returns>
        private static IEnumerable<EntryForkInformation> EnumerateEntryForks(PosixEntry posixEntry)
        {
            // Beyond the security, symlink and main data forks listed by the caller, a POSIX entry
            // has no named forks.
            yield break;
        }

        /// <summary>
        /// Raises if last call fails, with error being removed from <paramref name="okErrorList" />
        /// </summary>
        /// <typeparam name="TEntry">The type of the entry.</typeparam>
        /// <param name="entry">The entry.</param>
        /// <param name="call">The call.</param>
        /// <param name="okErrorList">The ok error list.</param>
        /// <exception cref="IOException"></exception>
        private static void ThrowUnlessErrnoAllowed<TEntry>(TEntry entry, Func<TEntry, int> call, params Errno[] okErrorList)
            where TEntry : EntryPath
        {
            // A zero return counts as success. Any other return reads the last errno, so nothing
            // may run between the call and GetLastError that could overwrite it.
            if (call(entry) == 0)
                return;
            var error = Stdlib.GetLastError();
            if (okErrorList.Contains(error))
                return;
            // Errors outside okErrorList are mapped to an exception tied to the entry that failed.
            // An empty okErrorList makes every failure throw.
            throw ToException(error, entry);
        }

        /// <inheritdoc />
        public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Delete, bool recurse = false, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var posixEntry = GetPosixEntry(path, access, transactionSource, identitySource);
            // Children are split by IsDirectory into at most two groups: key false holds files,
            // key true holds directories. A missing key means no children of that kind, so the
            // empty case falls back to an empty sequence below.
            var filesAndDirectories = GetChildren(posixEntry, out _, EntryAccess.Enumerate).GroupBy(_ => _.IsDirectory).ToDictionary(_ => _.Key);
            // Without recurse, any child file or directory makes the delete fail before anything
            // is removed. With recurse, files go first and then subdirectories, each through
            // Delete, so every subtree is emptied before its own directory is removed.
            if (recurse)
                foreach (var file in filesAndDirectories.GetOptional(false) ?? Empty<EntryPath>.Enumerable)
                    ThrowUnlessErrnoAllowed(file, DeleteFile, Errno.ENOENT);
            else
            if (filesAndDirectories.ContainsKey(false))
                throw new IOException();
            if (recurse)
                foreach (var directory in filesAndDirectories.GetOptional(true) ?? Empty<EntryPath>.Enumerable)
                    ThrowUnlessErrnoAllowed(directory, Delete, Errno.ENOENT, Errno.ENOTDIR);
            else
            if (filesAndDirectories.ContainsKey(true))
                throw new IOException();

            // The entry itself is removed last, only after its children are gone (a file is
            // unlinked, a directory removed). ENOENT and ENOTDIR are tolerated here too.
            ThrowUnlessErrnoAllowed(posixEntry, posixEntry.IsDirectory ? DeleteDirectory : DeleteFile, Errno.ENOENT, Errno.ENOTDIR);
        }

        internal void RaiseChanged(long id)
        {
            changeHandler.Raise(this, IOEvent.From(id));
        }

        internal void RaiseRenamed(long id)
        {
            ioChangedHandlers.Raise(this, IOEvent.From(id));
        }

        /// <inheritdoc />
        public override bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var overWrite = options.HasFlag(EntryMoveOptions.Overwrite);
            var posixSourceFile = GetPosixEntry(sourcePath, EntryAccess.Delete, transactionSource, identitySource);
            // The target needs Delete access only when it may be replaced. Otherwise no access is
            // requested on it.
            var posixTargetFile = GetPosixEntry(targetPath, overWrite ? EntryAccess.Delete : EntryAccess.None, transactionSource, identitySource);
            // With Overwrite a plain rename replaces the target, or creates it when absent. Without
            // it, RENAME_NOREPLACE makes the rename fail when the target already exists. Failure
            // comes back as false, not as an exception.
            var errno = posixSourceFile.Rename(posixTargetFile, overWrite ? RenameFlags.None : RenameFlags.RENAME_NOREPLACE);
            return errno == 0;
        }

        /// <inheritdoc />
        public override bool TryCopy(AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback callback = null, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var noOverwrite = options.HasFlag(EntryCopyOptions.NoOverwrite);
            // A null callback is replaced by DefaultCallback, so the inner TryCopy always receives
            // a callback.
            if (callback == null)
                callback = DefaultCallback;
            var source = GetPosixEntry(sourcePath, EntryAccess.Read, transactionSource, identitySource);
            // Write access on the target is requested only when overwriting is allowed.
            var target = GetPosixEntry(targetPath, noOverwrite ? EntryAccess.None : EntryAccess.Write, transactionSource, identitySource);
            return TryCopy(source, target, options, callback, transactionSource, identitySource);
        }

        protected override EntryPath TryParsePath(string literal)
        {
            // Null or empty literals are rejected before any path is built. A literal that
            // ParsePath refuses also gives null, not an exception.
            if (string.IsNullOrEmpty(literal))
                return null;
            return ParsePath(literal);
        }

        #region IOwnerFileSystem9

        /// <summary>
        /// Gets the owner of a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// File owner
        /// </returns>
        public object GetOwner(AnyPath path)
        {
            var posixEntry = GetPosixEntry(path, EntryAccess.GetSecurity);
            return posixEntry.GetOwner();
        }

        /// <summary>
        /// Sets the owner of a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="owner">The owner.</param>
        public void SetOwner(AnyPath path, object owner)
        {
            var posixEntry = GetPosixEntry(path, EntryAccess.SetSecurity);
            posixEntry.SetOwner(owner);
        }

        #endregion
        #region Drives

        /// <summary>
        /// Gets the type of the drive.
        /// </summary>
        /// <param name="s">The drive info.</param>
        /// <returns>Drive type</returns>
        [Timeout(DelayS = 2)]
        private static DriveType? GetDriveType(IDriveInfo s)
        {
            try
            {
                // The drive type is read before IsReady, so a drive whose readiness check throws
                // is still listed, reported as CDRom. If reading DriveType throws, the drive is
                // reported as null and EnumerateDriveTypes skips it.
                var driveType = s.DriveType;
                try
                {
                    s.IsReady.IgnoreThrow();
                }
                catch
                {
                    return DriveType.CDRom;
                }
                return driveType;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets all drives.
        /// </summary>
        /// <returns>Drives</returns>
        private IEnumerable<(EntryPath EntryPath, DriveType DriveType)> EnumerateDriveTypes()
        {
            foreach (var drivePair in GetCachedDrives())
            {
                var driveType = GetDriveType(drivePair.Value);
                if (driveType == null)
                    continue;
                yield return (drivePair.Key, driveType.Value);
            }
        }

        /// <summary>
        /// Gets the cached drives.
        /// </summary>
        private IReadOnlyDictionary<EntryPath, IDriveInfo> GetCachedDrives()
        {
            // The cache is created on first use and expires after 5 seconds, so drive lists can
            // lag real mounts by up to that long. The null-coalescing assignment is not atomic, so
            // concurrent first calls may each create a cache.
            var drives = driveCache ??= new ExpiringLazy<IReadOnlyDictionary<EntryPath, IDriveInfo>>(LoadDrives, UnitsUtility.s(5), true, true);
            return drives.Value;
        }

        /// <summary>
        /// Loads the drive dictionary.
        /// </summary>
        protected virtual IReadOnlyDictionary<EntryPath, IDriveInfo> LoadDrives()
        {
            // The base implementation has no drives, so all drive queries return nothing until a
            // derived class overrides this.
            return Empty<EntryPath, IDriveInfo>.Dictionary;
        }

        /// <summary>
        /// Gets all the local drives.
        /// </summary>
        /// <returns>
        /// Drive entry paths
        /// </returns>
        protected virtual IEnumerable<PosixEntry> GetDrives()
        {
            yield break;
        }

        /// <summary>
        /// Gets the drives below the specified reference path.
        /// </summary>
        /// <param name="referencePath">The reference path.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns>
        /// Drives below reference path
        /// </returns>
        public IEnumerable<EntryPath> GetDrivesBelow(AnyPath referencePath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var posixEntry = GetPosixEntry(referencePath, EntryAccess.Enumerate | EntryAccess.Read, transactionSource, identitySource);
            var entryPath = posixEntry.EntryPath;
            foreach (var drive in GetCachedDrives())
                if (drive.Key.StartsWith(entryPath))
                    yield return drive.Key;
        }

        /// <summary>
        /// Gets the drive the owns the specified reference path.
        /// </summary>
        /// <param name="referencePath">The reference path.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public EntryPath GetOwnerDrive(AnyPath referencePath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            referencePath = GetPosixEntry(referencePath, EntryAccess.Read, transactionSource, identitySource).EntryPath;
            // Among drives that hold the path, the nearest (longest) is chosen. The result is null
            // when no cached drive contains the path.
            return GetCachedDrives().Keys.Where(d => referencePath.EntryPath!.StartsWith(d)).MaxBy(d => d.Length);
        }

        #endregion
    }
}
