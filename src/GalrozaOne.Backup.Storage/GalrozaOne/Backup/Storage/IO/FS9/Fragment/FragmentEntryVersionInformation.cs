using GalrozaOne.Exceptions;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using static GalrozaOne.Utility.EnumUtility;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    /// <summary>
    /// Fragment entry version
    /// </summary>
    [DebuggerDisplay("{Version}, flags={Flags}")]
    [DataContract(Name = "FragmentEntryVersionInformation")]
    public class FragmentEntryVersionInformation : EntryVersionInformation
    {
        /// <summary>
        /// Gets the flags.
        /// </summary>
        [DataMember(Name = "Flags")]
        public FragmentEntryVersionFlags Flags { get; set; }

        /// <summary>
        /// The entry
        /// </summary>
        private FragmentEntry entry;

        /// <summary>
        /// Gets or sets the entry.
        /// </summary>
        /// <value>
        /// The entry.
        /// </value>
        public FragmentEntry Entry
        {
            // Null until assigned; the setter below enforces single assignment.
            get => entry;
            set
            {
                if (entry == value) return;
                // An entry can be assigned only once: setting the same instance again is a no-op,
                // while replacing a set entry or clearing it with null throws.
                if (entry != null) throw new MisconceptionException("E2053");
                entry = value ?? throw new MisconceptionException("E2055");
                // The folder flag follows the entry, not the flags passed at construction: an
                // entry with a backing directory path marks this version as a folder, otherwise
                // the flag is cleared.
                if (entry.FullBackingDirectoryPath == null)
                    Flags &= ~FragmentEntryVersionFlags.IsFolder;
                else
                    Flags |= FragmentEntryVersionFlags.IsFolder;
            }
        }

        /// <summary>
        /// The backing path
        /// </summary>
        private readonly EntryPath backingPath;

        /// <summary>
        /// Gets the backing path.
        /// </summary>
        [DataMember(Name = "BackingPath", EmitDefaultValue = false)]
        public EntryPath BackingPath
        {
            get => backingPath;
            // Init-only so the path can be set by the constructor and by deserialization, but not
            // changed afterwards.
            init => backingPath = value;
        }

        /// <summary>
        /// Gets or sets the content file system.
        /// </summary>
        /// <value>
        /// The content file system.
        /// </value>
        public IFileSystem9 ContentFileSystem { get; set; }

        /// <summary>
        /// Gets or sets the content path.
        /// </summary>
        [DataMember(Name = "ContentPath", EmitDefaultValue = false)]
        public EntryPath ContentPath { get; set; }

        /// <summary>
        /// The forks
        /// </summary>
        private FragmentEntryFork[] forks;

        /// <summary>
        /// Gets the forks.
        /// </summary>
        /// <returns></returns>
        internal IReadOnlyList<FragmentEntryFork> GetForks() =>
            forks ??= fragmentFileSystem.EnumerateForks(this, false, transactionSource, identitySource).ToArray();

        /// <summary>
        /// Gets the fragments that the forks of this version refer to, each once.
        /// </summary>
        internal IEnumerable<FragmentReference> Link =>
            GetForks().Where(f => f?.FragmentReferences != null).SelectMany(f => f.FragmentReferences!).Where(r => r != null).Distinct();

        /// <summary>
        /// The metadata resolved
        /// </summary>
        private bool metadataResolved;
        /// <summary>
        /// The metadata
        /// </summary>
        private FragmentEntryVersionAttributes metadata;

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <returns></returns>
        private FragmentEntryVersionAttributes GetMetadata()
        {
            // Metadata is read from the file system at most once per instance and then cached,
            // including the fallback defaults.
            if (!metadataResolved)
            {
                // The flag is set before the read, so a read that throws is not retried on later
                // calls and metadata stays null, letting the overrides fall back to the base
                // values.
                metadataResolved = true;
                // Missing stored metadata falls back to defaults built from the folder flag and
                // the version time, so the time and type overrides always have a value to return.
                metadata = fragmentFileSystem.ReadVersionAttributes(this, transactionSource, identitySource) ?? GetDefaultMetadata();
            }
            return metadata;
        }

        /// <summary>
        /// The file system
        /// </summary>
        private FragmentFileSystem9 fragmentFileSystem;
        /// <summary>
        /// The identity source
        /// </summary>
        private IdentitySource identitySource;
        /// <summary>
        /// The transaction source
        /// </summary>
        private TransactionSource transactionSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentEntryVersionInformation" /> class.
        /// </summary>
        /// <param name="backingPath">The backing path.</param>
        /// <param name="version">The version.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="fragmentFileSystem">The fragment file system.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <exception cref="ArgumentException">Version must be UTC</exception>
        internal FragmentEntryVersionInformation(EntryPath backingPath, DateTime version, FragmentEntryVersionFlags flags, EntryVersionInformationAttributes attributes,
            FragmentFileSystem9 fragmentFileSystem, TransactionSource transactionSource, IdentitySource identitySource)
            : base(version, null, version, version, flags.HasAny(FragmentEntryVersionFlags.IsFolder) ? EntryVersionType.Directory : EntryVersionType.File, 0, GetState(flags), extendedAttributes: attributes)
        {
            // Only UTC versions are accepted, because the version time also seeds the creation and
            // last-write times.
            if (version.Kind != DateTimeKind.Utc) throw new ArgumentException("Version must be UTC");
            this.fragmentFileSystem = fragmentFileSystem;
            this.identitySource = identitySource;
            this.transactionSource = transactionSource;
            BackingPath = backingPath;
            // Flags is set after the base constructor has already derived the type and state from
            // the same flags, so both views start in agreement.
            Flags = flags;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is directory.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is directory; otherwise, <c>false</c>.
        /// </value>
        public override bool IsDirectory => Flags.HasAny(FragmentEntryVersionFlags.IsFolder);

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override EntryVersionType Type
            => GetMetadata()?.Type is EntryVersionType.File && base.Type is EntryVersionType.Directory ? EntryVersionType.Directory : GetMetadata()?.Type ?? base.Type;

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        public override EntryVersionAttributes Attributes => GetMetadata()?.Attributes ?? base.Attributes;

        /// <summary>
        /// Gets the creation time UTC.
        /// </summary>
        public override DateTime? CreationTimeUtc => GetMetadata()?.CreationTime ?? base.CreationTimeUtc;

        /// <summary>
        /// Gets the last write time UTC.
        /// </summary>
        /// <value>
        /// The last write time UTC.
        /// </value>
        public override DateTime? LastWriteTimeUtc => GetMetadata()?.LastWriteTime ?? base.LastWriteTimeUtc;

        /// <summary>
        /// Gets the size.
        /// </summary>
        public override EntrySize Size
            => GetForks() != null ? new EntrySize(GetForks().Sum(s => s.ForkLength), GetForks().SingleOrDefault(s => s.IsMainData())?.ForkLength) : base.Size;

        /// <summary>
        /// Gets the default metadata.
        /// </summary>
        /// <returns></returns>
        private FragmentEntryVersionAttributes GetDefaultMetadata() =>
            new() { Type = IsDirectory ? EntryVersionType.Directory : EntryVersionType.File, CreationTime = Version, LastWriteTime = Version };

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <returns></returns>
        private static EntryState GetState(FragmentEntryVersionFlags flags)
        {
            // Deleted maps to deleted, and both the legacy potentially corrupted flag and the
            // corrupted flag map to the single potentially corrupted state.
            var state = EntryState.None;
            if (flags.HasAny(FragmentEntryVersionFlags.IsDeleted))
                state |= EntryState.Deleted;
            if (flags.HasAny(FragmentEntryVersionFlags.IsPotentiallyCorruptedLegacy | FragmentEntryVersionFlags.IsCorrupted))
                state |= EntryState.Corrupted;
            return state;
        }

        /// <summary>
        /// Attaches this instance to a file system, unless already attached.
        /// </summary>
        internal void Attach(FragmentFileSystem9 fileSystem, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // The first attached file system wins; later calls leave the existing sources
            // untouched, so a version built with a file system keeps it.
            if (fragmentFileSystem != null)
                return;
            fragmentFileSystem = fileSystem;
            this.transactionSource = transactionSource;
            this.identitySource = identitySource;
        }

        /// <summary>
        /// Clones this instance with the specified <see cref="EntryVersionInformationAttributes" />.
        /// </summary>
        /// <param name="entryVersionInformationAttributes">The <see cref="EntryVersionInformationAttributes" />.</param>
        /// <returns>
        /// The modified version
        /// </returns>
        public override EntryVersionInformation With(EntryVersionInformationAttributes entryVersionInformationAttributes)
            => new FragmentEntryVersionInformation(BackingPath, Version, Flags, entryVersionInformationAttributes,
                fragmentFileSystem, transactionSource, identitySource)
            {
                ContentPath = ContentPath,
                ContentFileSystem = ContentFileSystem,
                Entry = Entry,
            };
    }
}
