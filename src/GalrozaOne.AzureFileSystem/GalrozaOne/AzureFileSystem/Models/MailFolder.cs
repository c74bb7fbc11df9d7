/*
 * Models a mail folder as a MappedObject whose counts, names, hidden flag and folder IDs are each
 * tagged with a MappedProperty key, plus a derived entry name.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.AzureFileSystem.Models
{
    public class MailFolder : MappedObject
    {
        [MappedProperty("childFolderCount")]
        public int ChildFolderCount { get; set; }

        [MappedProperty("displayName")]
        public string DisplayName { get; set; }

        [MappedProperty("isHidden")]
        public bool IsHidden { get; set; }

        [MappedProperty("id")]
        public string ID { get; set; }

        [MappedProperty("parentFolderId")]
        public string ParentFolderID { get; set; }

        [MappedProperty("totalItemCount")]
        public int TotalItemCount { get; set; }

        [MappedProperty("unreadItemCount")]
        public int UnreadItemCount { get; set; }

        /// <summary>
        /// Falls back to ID only when DisplayName is null; an empty display name is still returned.
        /// </summary>
        public string EntryName => DisplayName ?? ID;

    }
}
