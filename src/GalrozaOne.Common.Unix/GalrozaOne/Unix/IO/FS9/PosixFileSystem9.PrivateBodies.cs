/*
 * Private POSIX implementations of the file system's entry operations: fork listing and opening,
 * ownership, versions, drive lookup, change notifications, streams and timestamps. Most of them
 * resolve an AnyPath to a PosixEntry with GetEntry and then act on its LiteralPath through
 * Mono.Unix calls. Notification methods share the notifyFileSystem field through
 * GetNotifyFileSystem, and DisposeNotifier clears it. GetOwnerGroup and SetOwnerGroup pass an
 * OwnerGroup back and forth as an untyped object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Net.Http;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using Mono.Unix;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.IO.FS9
{
    public abstract partial class PosixFileSystem9 : FileSystem9<PosixEntry>
    {
        private IEnumerable<EntryForkInformation> GetOrderedForks(AnyPath path, DateTime? version, EntryAccess access,
                             TransactionSource transactionSource, IdentitySource identitySource)
        {
            // OrderBy is lazy and stable, so forks are enumerated only when the result is read,
            // and forks with equal precedence keep their EnumerateForks order.
            return EnumerateForks(path, access).OrderBy(DelegateCache.Instance.GetPrecedence);
        }

        private int GetBlockSize(AnyPath path)
        {
            return 4096;
        }

        private int GetNameHash([CanBeNull] AnyPath path, [NotNull] string indicator)
        {
            return indicator.GetHashCode();
        }

        private object? GetOwnerGroup(AnyPath path)
        {
            // Ownership comes from the entry's on-disk metadata; the uid and gid are narrowed to
            // int for OwnerGroup, the same shape SetOwnerGroup later passes to chown.
            var unixFileInfo = new UnixFileInfo(GetEntry(path).LiteralPath);
            return new OwnerGroup
            {
                Owner = (int)unixFileInfo.OwnerUserId,
                Group = (int)unixFileInfo.OwnerGroupId
            };
        }

        private EntryPath ResolveOwnerDrivePath(AnyPath path, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var entryPath = GetEntryPath(path);
            return GetOwnerDrive(entryPath);
        }

        /// <summary>
        /// Gets the best drive matching this path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private EntryPath FindDriveForPath(EntryPath path)
        {
            // Keeps only drives that equal the path or contain it, then takes the one ranked
            // highest by DelegateCache.Instance.GetLength, which picks the most specific match
            // when drives nest.
            var filter = new AncestorFilter { Path = path, Comparer = EntryPathComparer.Create(this) };
            return GetDrives().
                Where(filter.IsSameOrAncestor).
                MaxBy(DelegateCache.Instance.GetLength);
        }

        [CanBeNull]
        private ImmutableArray<EntryVersionInformation>? TryGetVersions(AnyPath path, EntryAccess access,
                                              TransactionSource transactionSource, IdentitySource identitySource)
        {
            var entry = TryGetEntry(path);
            // An unresolvable entry and a missing file both give null rather than an empty array,
            // so callers can tell "no versions" from "no entry".
            if (entry == null)
                return null;

            try
            {
                entry.CheckExists();
                // Only the current state is reported, as a single version. The fresh array is not
                // referenced anywhere else, so wrapping it without a copy cannot leak later
                // changes.
                return ImmutableCollectionsMarshal.AsImmutableArray(new EntryVersionInformation[] { new PosixEntryVersionInformation(entry, EntryVersionInformationAttributes.None) });
            }
            catch (FileSystem9EntryNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            return null;
        }

        private IEnumerable<DriveInformation>? EnumerateDriveInformation(TransactionSource transactionSource,
                                                   IdentitySource identitySource)
        {
            return Array.Empty<DriveInformation>();
        }

        private bool IsVolumeValid(VolumeID volumeID)
        {
            return true;
        }

        private void DisposeNotifier(bool enabled)
        {
            // Clearing the field after disposal stops the disposed notifier from being reached
            // through it; a second call finds null and does nothing.
            notifyFileSystem?.SafeDispose();
            notifyFileSystem = null;
        }

        private bool StartListening(AnyPath path, bool recursive, bool enabled)
        {
            return GetNotifyFileSystem().Listen(path, recursive, enabled);
        }

        private IReadOnlyDictionary<EntryPath, IDriveInfo>? GetDriveMap()
        {
            // Reading the drive list is tried up to three times. Only the three caught exception
            // types trigger a retry, and any other exception propagates.
            for (var retry = 0; retry < 3; retry++)
                try
                {
                    var drives = DriveInfo.GetDrives();
                    return drives.ToSafeImmutableDictionary(DelegateCache.Instance.ToDrivePath, DelegateCache.Instance.CreateDriveInfo);
                }
                catch (NullReferenceException)
                {
                }
                catch (AccessViolationException)
                {
                }
                catch (ArgumentException)
                {
                }
                // retry
                FiberUtility.Sleep(1.s());
            // Reached after every attempt has failed, including a pause after the last one;
            // callers get an empty map, never null.
            return ImmutableDictionary<EntryPath, PosixFileSystem9.IDriveInfo>.Empty;
        }

        private void RaiseIOEvent([NotNull] IOEventArgs e)
        {
            changeHandler.Raise(this, e);
        }

        private EntryStream OpenEntryStream([NotNull] AnyPath anyPath, DateTime? version, EntryAccess access,
                                             TransactionSource transactionSource, IdentitySource identitySource)
        {
            var entry = GetEntry(anyPath);
            try
            {
                // The open flags come from the requested access, and the stream takes ownership of
                // the descriptor together with a MIME type guessed from the file name.
                var fileDescriptor = OpenFileDescriptor(entry, GetOpenFlags(access, false));
                return new PosixFileStream(
                    this,
                    fileDescriptor,
                    access,
                    entry,
                    EntryForkID.MainData,
                    MimeType.FromFileName(entry.LiteralPath),
                    null);
            }
            catch (UnauthorizedAccessException)
            {
                // Opening a directory is refused with an access error, so an existing container is
                // given an empty stream instead of failing.
                if (entry.Exists() && entry.IsContainer)
                    return new EntryStream(Stream.Null, entry, entry.Version, EntryForkID.MainData, null, null);
                throw;
            }
            catch (FileNotFoundException)
            {
                throw;
            }
            catch (PathTooLongException)
            {
                throw;
            }
            catch (DirectoryNotFoundException)
            {
                throw;
            }
            catch (IOException exception)
            {
                // Every other IOException is treated as a sharing violation, with the original
                // exception kept as the inner exception.
                throw new FileSystem9SharingViolationException("Sharing violation", entry, exception);
            }
        }

        private EntryStream? OpenFork(AnyPath anyPath, EntryForkID forkId, DateTime? version,
                                                 EntryAccess access, TransactionSource transactionSource,
                                                 IdentitySource identitySource)
        {
            var entry = GetEntry(anyPath);
            if (entry.IsSymlink)
            {
                if (forkId.Matches(SymlinkForkID))
                {
                    // The link target is read into a 1024-capacity buffer and returned as UTF-8
                    // bytes. A symlink asked for any other fork falls through to the checks below.
                    var sb = new StringBuilder(1024);
                    Syscall.readlink(entry.LiteralPath, sb);
                    return new EntryStream(new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString())), entry, entry.Version,
                                           SymlinkForkID, null, null);
                }
            }
            if (forkId.IsSecurity())
                return OpenSecurityFork(forkId, entry);
            if (forkId.Matches(AttributeForkID))
                return OpenAttributeFork(forkId, entry);
            // A null from the attribute-indicator fork means the fork id is not handled here, so
            // the base implementation is tried last.
            return
                OpenAttributeIndicatorFork(forkId, entry) ??
                base.OpenNonMainDataFork(anyPath, forkId, version, access, transactionSource, identitySource);
        }

        private void PauseNotifications()
        {
            GetNotifyFileSystem().PauseListen();
        }

        private void ResumeNotifications()
        {
            GetNotifyFileSystem().ResumeListen();
        }

        private void SetOwnerGroup(AnyPath anyPath, object data)
        {
            // The data must be an OwnerGroup, as produced by GetOwnerGroup; any other type throws
            // InvalidCastException.
            var ownerGroup = (OwnerGroup)data;
            Syscall.chown(GetEntry(anyPath).LiteralPath, ownerGroup.Owner, ownerGroup.Group);
        }

        private void SetTimestamps(AnyPath anyPath, DateTime? version, EntryVersionAttributes attributesAdded,
                                   EntryVersionAttributes attributesRemoved, DateTime? lastAccessTime,
                                   DateTime? lastWriteTime, TransactionSource transactionSource,
                                   IdentitySource identitySource)
        {
            var times = new TimesState
            {
                accessTime = lastAccessTime,
                modifyTime = lastWriteTime,
                entry = GetEntry(anyPath)
            };
            // When the path carries an open stream, the times are applied only once that stream is
            // disposed, so data still written through it cannot change the modify time afterwards.
            if (anyPath.EntryStream == null)
                times.ApplyTimes();
            else
                anyPath.EntryStream.Disposed += times.OnDisposed;
        }
    }
}
