using GalrozaOne.IO.FS9;
using System;
using System.Runtime.Serialization;

namespace GalrozaOne.AzureFileSystem.IO.FS9
{
    /// <summary>
    /// Serializable outlook entry
    /// </summary>
    [DataContract(Name = nameof(OutlookEntry), Namespace = "GalrozaOne.Common.Azure")]
    public class OutlookEntry : ParentedEntryPath
    {
        /// <summary>
        /// Only the cached name is mutable, because it is parsed lazily from Name.
        /// </summary>
        private readonly string _messageID;
        private readonly string _folderID;
        private OutlookEntryName _messageName;
        private readonly DateTime _version;
        private readonly long? _size;

        public OutlookEntry(EntryPath parent, string name, DateTime version, long? size = null, string folderID = null, string messageID = null) : base(parent, name)
        {
            Version = version;
            Size = size;
            FolderID = folderID;
            MessageID = messageID;
        }

        public string? UserID
        {
            get
            {
                // The user ID is the third path segment, so shorter paths have no user.
                return Length < 3 ? null : this[2];
            }
        }

        /// <summary>
        /// Gets or sets the message ID.
        /// </summary>
        /// <value>
        /// The message ID.
        /// </value>
        [DataMember(Name = nameof(MessageID), EmitDefaultValue = false)]
        public string? MessageID { get => _messageID; init => _messageID = value; }

        /// <summary>
        /// Gets or sets the folder ID.
        /// </summary>
        /// <value>
        /// The folder ID.
        /// </value>
        [DataMember(Name = nameof(FolderID), EmitDefaultValue = false)]
        public string? FolderID { get => _folderID; init => _folderID = value; }

        /// <summary>
        /// Parsed from Name on first access and then reused.
        /// </summary>
        public OutlookEntryName MessageName => _messageName ??= new(Name);

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [DataMember(Name = nameof(Version), EmitDefaultValue = false)]
        public DateTime Version { get => _version; init => _version = value; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        [DataMember(Name = nameof(Size), EmitDefaultValue = false)]
        public long? Size { get => _size; init => _size = value; }

        public EntryVersionType Type
        {
            get
            {
                // A message ID makes the entry a file even when a folder ID is also set. A folder
                // ID alone makes it a directory, and neither makes a placeholder.
                if (MessageID != null)
                    return EntryVersionType.File;
                if (FolderID != null)
                    return EntryVersionType.Directory;
                return EntryVersionType.Placeholder;
            }
        }

        public EntryVersionAttributes Attributes
        {
            get
            {
                return EntryVersionAttributes.Normal;
            }
        }

        /// <summary>
        /// Follows Type, so directories and any other container type count as directories.
        /// </summary>
        public bool IsDirectory { get => Type.IsContainer(); }
    }
}
