using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet
{
    /// <summary>
    /// Mailjet email attachment.
    /// </summary>
    [DataContract(Name = "MailjetEmailAttachment")]
    public class MailjetEmailAttachment
    {
        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        /// <value>
        /// The file name.
        /// </value>
        [DataMember(Name = "Filename", EmitDefaultValue = false)]
        public string? Filename { get; init; }

        /// <summary>
        /// Gets or sets the content type.
        /// </summary>
        /// <value>
        /// The content type.
        /// </value>
        [DataMember(Name = "ContentType", EmitDefaultValue = false)]
        public string? ContentType { get; init; }

        /// <summary>
        /// Gets or sets the content identifier (used for inline attachments)
        /// </summary>
        /// <value>
        /// The content identifier.
        /// </value>
        [DataMember(Name = "ContentID", EmitDefaultValue = false)]
        public string? ContentID { get; init; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        [DataMember(Name = "Base64Content", EmitDefaultValue = false)]
        public byte[]? Content { get; init; }
    }
}
