using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// A local POSIX entry: its path, and its stat (read from a directory listing or by lstat, on demand).
    /// </summary>
    public class PosixEntry : EntryPath
    {
        private readonly bool? isDirectory;
        private readonly bool? isSymlink;
        private IStat? stat;
        private bool statLoaded;

        /// <summary>
        /// Creates the entry at <paramref name="entryPath"/>; the directory and symlink flags, when given, come from a
        /// directory listing; the stat, when not given, is read when first needed.
        /// </summary>
        public PosixEntry(EntryPath entryPath, bool? isDirectory, bool? isSymlink, IStat? stat)
            : base(entryPath)
        {
            this.isDirectory = isDirectory;
            this.isSymlink = isSymlink;
            this.stat = stat;
            statLoaded = stat != null;
        }

        /// <summary>
        /// This entry, as its path.
        /// </summary>
        public EntryPath EntryPath => this;

        /// <summary>
        /// The local (POSIX) path.
        /// </summary>
        public string LiteralPath => ToUnix() ?? "/";

        /// <summary>
        /// The stat, or null when the entry does not exist.
        /// </summary>
        public IStat? Stat
        {
            get
            {
                if (!statLoaded)
                {
                    stat = TryLoadStat(LiteralPath);
                    statLoaded = true;
                }
                return stat;
            }
        }

        public bool IsDirectory => isDirectory ?? Stat?.PartialType == EntryVersionType.Directory;

        public bool IsSymlink => isSymlink ?? Stat?.IsSymlink ?? false;

        public bool IsContainer => IsDirectory;

        public EntryVersionType Type => Stat?.PartialType ?? (IsDirectory ? EntryVersionType.Directory : EntryVersionType.File);

        public EntryVersionAttributes Attributes => Stat?.Attributes ?? EntryVersionAttributes.None;

        public DateTime? CreationTimeUtc => Stat?.CreationTime;

        public DateTime? LastWriteTimeUtc => Stat?.LastWriteTime;

        /// <summary>
        /// The version of a POSIX entry is its last write time.
        /// </summary>
        public DateTime Version => LastWriteTimeUtc ?? DateTime.MinValue;

        public EntrySize Size => Stat?.Size ?? new EntrySize();

        public SecurityStat? Security => Stat?.Security;

        /// <summary>
        /// Reads the stat of <paramref name="path"/> without following a last symbolic link.
        /// </summary>
        /// <returns>The stat, or null when it can't be read</returns>
        public static IStat? TryLoadStat(string path)
        {
            if (Syscall.lstat(path, out var s) != 0)
                return null;
            return PosixStat.FromStat(s);
        }

        public bool Exists() => Stat != null;

        /// <exception cref="FileSystem9EntryNotFoundException">When the entry does not exist</exception>
        public void CheckExists()
        {
            if (!Exists())
                throw new FileSystem9EntryNotFoundException("Entry does not exist", this);
        }

        /// <summary>
        /// The versions: one, the entry as it is now; none when it does not exist.
        /// </summary>
        public ImmutableArray<EntryVersionInformation> GetVersionInformations()
        {
            if (!Exists())
                return ImmutableArray<EntryVersionInformation>.Empty;
            return ImmutableArray.Create<EntryVersionInformation>(new PosixEntryVersionInformation(this, EntryVersionInformationAttributes.None));
        }

        /// <summary>
        /// The owner and group, as <see cref="OwnerGroup"/>.
        /// </summary>
        public object GetOwner()
        {
            var security = Security ?? throw new FileSystem9EntryNotFoundException("Entry does not exist", this);
            return new OwnerGroup { Owner = (int)security.UserId, Group = security.GroupId };
        }

        /// <summary>
        /// Sets the owner and group from an <see cref="OwnerGroup"/>.
        /// </summary>
        public void SetOwner(object owner)
        {
            var ownerGroup = (OwnerGroup)owner;
            if (Syscall.lchown(LiteralPath, unchecked((uint)ownerGroup.Owner), unchecked((uint)ownerGroup.Group)) != 0)
                throw PosixFileSystem9.ToException(Stdlib.GetLastError(), this);
        }

        /// <summary>
        /// Renames this entry to <paramref name="target"/>.
        /// </summary>
        /// <returns>The errno, 0 on success</returns>
        public Errno Rename(PosixEntry target, RenameFlags flags) => RenameSyscall.Rename(LiteralPath, target.LiteralPath, flags);
    }
}
