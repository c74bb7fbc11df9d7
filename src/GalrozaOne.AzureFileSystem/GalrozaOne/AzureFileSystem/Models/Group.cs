
namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Group model
    /// https://docs.microsoft.com/en-us/onedrive/developer/rest-api/resources/group
    /// </summary>
    public class Group
        : MappedObject
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [MappedProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        [MappedProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the mail.
        /// </summary>
        /// <value>
        /// The mail.
        /// </value>
        [MappedProperty("mail")]
        public string Mail { get; set; }

        /// <summary>
        /// Gets the name of the entry.
        /// </summary>
        /// <value>
        /// The name of the entry.
        /// </value>
        public string EntryName => (DisplayName ?? Mail) ?? Id;
    }
}
