/*
 * Holds a mail folder's fields in MappedObject storage under camelCase keys rather than in backing
 * fields; each MappedProperty attribute routes its property's get and set through that storage.
 */
using Newtonsoft.Json.Linq;

namespace GalrozaOne.Azure.Models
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
        /// Falls back to ID when DisplayName is null, so a folder without a display name still gets
        /// a usable label.
        /// </summary>
        public string EntryName => DisplayName ?? ID;
    }
}
