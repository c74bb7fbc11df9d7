using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Information about a file or a folder
    /// </summary>
    [DebuggerDisplay("{Name}, dir={IsDirectory}")]
    [DataContract]
    public partial class FileInformation : ICloneable
    {
        /// <summary>
        /// Shared sentinel meaning "listing not available", told apart from a real listing by
        /// IsNoListing; it is one mutable instance, so changing its element changes it for every
        /// user.
        /// </summary>
        public static readonly FileInformation[] NoListing =
        {
            new FileInformation { Name = "*" }
        };

        /// <summary>
        /// The file name (not filesystem path).
        /// </summary>
        [Description("File name")]
        [DataMember(Name = "Name")]
        public string? Name { get; set; }

        /// <summary>
        /// Entry path
        /// </summary>
        [Description("Entry path")]
        [DataMember(Name = "entryPath")]
        public EntryPath? EntryPath { get; set; }

        /// <summary>
        /// File name on server
        /// </summary>
        [Description("Internal file name")]
        [DataMember(Name = "InternalName", EmitDefaultValue = false)]
        public string? InternalName { get; set; }

        /// <summary>
        /// IsDirectory and IsFile are stored independently; both can be false, and false values are
        /// left out of the serialized form.
        /// </summary>
        [Description("true if file is directory")]
        [DataMember(Name = "IsDirectory", EmitDefaultValue = false)]
        public bool IsDirectory { get; set; }

        /// <summary>
        /// Copy carries this flag, but VersionInformation and the versioned constructor ignore it.
        /// </summary>
        [DataMember(Name = "IsFile", EmitDefaultValue = false)]
        public bool IsFile { get; set; }

        /// <summary>
        /// The file length when saved to backup.
        /// </summary>
        [Description("File length, in bytes")]
        [DataMember(Name = "Length")]
        public long Length { get; set; }

        /// <summary>
        /// Times are nullable and omitted when null, so an absent time is told apart from a zero
        /// date.
        /// </summary>
        [Description("Creation time")]
        [DataMember(Name = "CreationTime", EmitDefaultValue = false)]
        public DateTime? CreationTime { get; set; }

        /// <summary>
        /// The time the file was last modified in UTC format.
        /// </summary>
        [Description("change time")]
        [DataMember(Name = "LastWriteTime", EmitDefaultValue = false)]
        public DateTime? LastWriteTime { get; set; }

        /// <summary>
        /// The last access time of the file in UTC format.
        /// </summary>
        [Description("Access time")]
        [DataMember(Name = "LastReadTime", EmitDefaultValue = false)]
        public DateTime? LastReadTime { get; set; }

        /// <summary>
        /// Gets the version information.
        /// </summary>
        public EntryVersionInformation VersionInformation =>
            new(
                LastWriteTime?? Time.Now.DateTimeUtc,
                IsDirectory ? null : new EntrySize(length: Length),
                CreationTime,
                LastWriteTime,
                LastReadTime,
                IsDirectory ? FileAttributes.Directory : 0
                );

        /// <summary>
        /// The directory flag and times come from the version data, but the length is passed
        /// separately and is not read from it; InternalName and IsFile stay unset.
        /// </summary>
        public FileInformation(EntryPath entryPath, EntryVersionInformation versionInformation, long length)
        {
            Name = entryPath.Name;
            // Shallow clone so later changes to the caller's path object do not change this
            // entry's path.
            EntryPath = entryPath.ShallowClone();
            IsDirectory = versionInformation.IsDirectory;
            Length = length;
            CreationTime = versionInformation.CreationTimeUtc;
            LastWriteTime = versionInformation.LastWriteTimeUtc;
            LastReadTime = versionInformation.LastAccessTimeUtc;
        }

        /// <summary>
        /// Determines whether [is no listing] [the specified file informations].
        /// </summary>
        /// <param name="fileInformations">The file informations.</param>
        public static bool IsNoListing(FileInformation[] fileInformations)
        {
            // Matches any single-entry array whose name is "*", not only the NoListing instance;
            // an empty array is an empty listing, not "no listing".
            return fileInformations.Length == 1 && fileInformations[0].Name == "*";
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A copy</returns>
        public FileInformation Clone()
        {
            // Builds through Copy, then carries EntryPath and InternalName into the clone.
            FileInformation fileInformation = new();
            Copy(fileInformation);
            fileInformation.EntryPath = EntryPath?.ShallowClone();
            fileInformation.InternalName = InternalName;
            return fileInformation;
        }

        /// <summary>
        /// Copies the current instance into the parameter. This is basically a clone, but lets derived classes do their own assignment.
        /// </summary>
        /// <param name="fileInformation">The file information.</param>
        public void Copy(FileInformation fileInformation)
        {
            // EntryPath and InternalName are not copied; the target keeps its previous values for
            // them.
            fileInformation.Name = Name;
            fileInformation.IsDirectory = IsDirectory;
            fileInformation.IsFile = IsFile;
            fileInformation.Length = Length;

            fileInformation.CreationTime = CreationTime;
            fileInformation.LastWriteTime = LastWriteTime;
            fileInformation.LastReadTime = LastReadTime;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
