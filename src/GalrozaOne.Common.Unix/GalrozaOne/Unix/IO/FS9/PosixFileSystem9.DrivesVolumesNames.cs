/*
 * Maps volume IDs and entry paths onto local drives and reports drive details built from a cached
 * drive table, returning null when a drive is absent or unreadable. Lock state and encryption keys
 * live as entries on the drive root, named by lockLabel and encryptionKeyName. Volumes are mounted
 * as local symbolic links, and each mount is recorded in mountPoints. GetCorrectPathCase and
 * UnmountVolume later consult that map. Entry names compare and hash with ordinal,
 * case-insensitive rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9.Aspect;

namespace GalrozaOne.Unix.IO.FS9
{
    public abstract partial class PosixFileSystem9 : FileSystem9<PosixEntry>, IAuditFileSystem9, ICopyFileSystem9, INotifyFileSystem9, IDriveFileSystem9, INameFileSystem9, IAttributesFileSystem9, IOwnerFileSystem9, IChildrenComponentSystem
    {
        #region IDriveFileSystem9 implementation

        protected EntryPath GetOwnerDrive(EntryPath entryPath)
        {
            // The entry path is mapped first, and the drive is taken from the mapped path.
            return Map(entryPath).Drive();
        }

        public virtual DriveInformation GetDriveInformation(AnyPath anyPath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Any path is reduced to its drive path and corrected through mount points before it
            // is mapped and looked up. The transaction and identity sources are not used.
            var mapPath = Map(GetCorrectPathCase(GetDrivePath(anyPath)));
            return BuildDriveInformation(mapPath);
        }

        /// <summary>
        /// Returns null instead of throwing in two cases: the drive is not in the cached table, or
        /// reading its properties raises one of the four caught exception types. IsVolumePlugged
        /// and GetVolumes rely on that null.
        /// </summary>
        private DriveInformation BuildDriveInformation(EntryPath drivePath)
        {
            try
            {
                if (!GetCachedDrives().TryGetValue(drivePath, out var drive))
                {
                    return null;
                }
                // The flags accumulate, so a CD-ROM drive that is not ready carries both NotReady
                // and IsCDRom.
                var driveAttributes = DriveAttributes.None;
                if (!drive.IsReady)
                    driveAttributes |= DriveAttributes.NotReady;
                if (GetDriveType(drive) == DriveType.CDRom)
                    driveAttributes |= DriveAttributes.IsCDRom;
                // Used space is total minus total free. For example, a total of 500 with 200 free
                // gives 300 used. Available free space is passed separately and can be lower than
                // total free.
                return new DriveInformation(driveAttributes, drive.TotalSize, drive.TotalSize - drive.TotalFreeSpace, drive.AvailableFreeSpace, drive.VolumeLabel);
            }
            catch (ArgumentException)
            {
            }
            catch (IOException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }

        #endregion

        #region IAuditFileSystem9

        public void LockVolume(VolumeID volumeID)
        {
            var drive = Map(volumeID);
            SetVolumeLocked(drive, true);
        }

        public void UnlockVolume(VolumeID volumeID, string encryptionKey, bool temporary = true)
        {
            var drive = Map(volumeID);
            // A null key skips the key file and only unlocks. A string that is not Base64 throws
            // FormatException before anything is written.
            if (encryptionKey != null)
            {
                var bytes = System.Convert.FromBase64String(encryptionKey);
                var path = Dos.Combine(drive, encryptionKeyName);
                // The key file is written before the unlock below, so the volume is never unlocked
                // without its key in place.
                using (var stream = Create(path))
                    stream.Write(bytes, 0, bytes.Length);
                // The path is recorded in encryptionKeyPath only when the key is temporary.
                if (temporary)
                {
                    encryptionKeyPath = path;
                }
            }
            SetVolumeLocked(drive, false);
        }

        public bool IsVolumePlugged(VolumeID volumeID)
        {
            var drive = Map(volumeID);
            // A volume counts as plugged when its drive is found in the cached table and can be
            // read without a caught exception.
            return BuildDriveInformation(drive) != null;
        }

        public void PlugVolume(VolumeID volumeID, bool temporary = true)
        {
            var drive = Map(volumeID);
            SetVolumePlugged(drive, true, temporary);
        }

        public void UnplugVolume(VolumeID volumeID)
        {
            var drive = Map(volumeID);
            // Unplugging always passes false for temporary.
            SetVolumePlugged(drive, false, false);
        }

        #endregion

        #region Drive pluggable things

        public IEnumerable<DriveInformation> GetVolumes(TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Drives whose information cannot be built are filtered out. The query is lazy, so
            // drive information is rebuilt each time the sequence is enumerated.
            return GetCachedDrives().Select(s => BuildDriveInformation(s.Key)).Where(v => v != null);
        }

        public EntryPath MountVolume(VolumeID volumeID, EntryPath mountPath = null, EntryAccess access = EntryAccess.ReadWrite, bool temporary = true)
        {
            var drivePath = Map(volumeID);
            // Without a mount path, a random name directly under the volume's own drive path is
            // used, converted to a relative path.
            if (mountPath == null)
                mountPath = ToRelative(Path.Combine(drivePath.ToString(), Path.GetRandomFileName()));
            var localMountPath = ToPath(Map(mountPath));
            // An existing directory at the mount location is removed first, because
            // Directory.CreateSymbolicLink throws when something already exists at the link path.
            if (Directory.Exists(localMountPath))
            {
                RemoveVirtualDirectory(localMountPath);
            }
            Directory.CreateSymbolicLink(localMountPath, ToPath(drivePath));
            // The entry is overwritten, so mounting the same volume twice keeps only the latest
            // mount path in the map.
            mountPoints[volumeID] = mountPath;
            return mountPath;
        }

        public void UnmountVolume(EntryPath mountPath)
        {
            var localMountPath = ToPath(Map(mountPath));
            RemoveVirtualDirectory(localMountPath);
            // Matches are copied to a list before removal, and every volume mounted at this path
            // is removed from the map.
            foreach (var mountPoint in mountPoints.Where(m => m.Value.Equals(mountPath)).ToList())
                mountPoints.TryRemove(mountPoint.Key, out _);
        }

        public string LoadEncryptionKey(VolumeID volumeID)
        {
            var drive = Map(volumeID);
            var keyPath = Dos.Combine(drive, encryptionKeyName);
            try
            {
                if (!this.Exists(keyPath))
                    return null;
                using (var stream = Open(keyPath))
                {
                    // Key files over 1024 bytes are treated as having no key. An empty file reads
                    // zero bytes and also yields null.
                    if (stream.Length > 1024)
                        return null;
                    var keyBytes = new byte[stream.Length];
                    var readBytes = stream.Read(keyBytes, 0, keyBytes.Length);
                    if (readBytes <= 0)
                        return null;
                    // Only the bytes actually read are encoded.
                    return System.Convert.ToBase64String(keyBytes, 0, readBytes);
                }
            }
            catch (ArgumentException)
            {
            }
            catch (IOException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }

        public bool IsVolumeLocked(VolumeID volumeID)
        {
            var drive = Map(volumeID);
            // The volume counts as locked whenever an entry named by lockLabel exists on its
            // drive.
            return this.Exists(Dos.Combine(drive, lockLabel));
        }


        #endregion

        #region INameFileSystem9 implementation

        public string GetCreatableEntryName(AnyPath parentFolderPath, string rawEntryName)
        {
            return rawEntryName;
        }

        public EntryPath GetCreatablePath(EntryPath path)
        {
            return path;
        }

        public EntryPath GetCorrectPathCase(EntryPath path)
        {
            // The candidates are the path itself plus, for each ancestor mount point that is a
            // local reparse point, the path rebased onto the link's target. For example, /m/a
            // under a mount /m that links to /vol/x also yields /vol/x/a.
            var result = new List<EntryPath>() { path };
            foreach (var mountPoint in mountPoints
                .Where(mountPoint => path.IsChildOf(mountPoint.Value))
                .Where(mountPoint => File.GetAttributes(ToPath(mountPoint.Value)).HasFlag(FileAttributes.ReparsePoint))
                .Select(mountPoint => (Link: mountPoint.Value, Target: MapFromLocal(new FileInfo(ToPath(mountPoint.Value)).LinkTarget))))
            {
                // The path as seen through the mount point's target
                result.Add(path.ReplaceBase(mountPoint.Link, mountPoint.Target));
            }
            // The longest candidate wins, so in the example /vol/x/a is returned.
            // OrderByDescending is stable, so the original path wins ties because it is first.
            return result.OrderByDescending(s => s.ToString().Length).First();
        }

        public int GetMaximumPathLength(AnyPath path)
        {
            // A fixed value, whatever the path.
            return 256;
        }

        public int CompareNames(AnyPath parent, string aName, string bName)
        {
            // Comparison and hashing both use OrdinalIgnoreCase, so names that differ only by case
            // compare equal and share a hash code.
            return StringComparer.OrdinalIgnoreCase.Compare(aName, bName);
        }

        public int GetNameHashCode(AnyPath parent, string name)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(name);
        }

        #endregion

        #region INotifyFileSystem9

        public event EventHandler<NotifyFileSystem9EventArgs> EntryChanged
        {
            // Subscriptions are forwarded to the handler add and remove methods rather than stored
            // in an event field here.
            add => AddEntryChangedHandler(value);
            remove => RemoveEntryChangedHandler(value);
        }

        #endregion
    }
}
