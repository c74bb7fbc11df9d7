using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet
{
    /// <summary>
    /// Send Email
    /// https://dev.mailjet.com/guides/?shell#send-email
    /// Parameters
    /// https://dev.mailjet.com/guides/?shell#parameters
    /// </summary>
    [DataContract(Name = "MailjetMessage")]
    public class MailjetMessage
    {
        /// <summary>
        /// Gets or sets from.
        /// </summary>
        /// <value>
        /// From.
        /// </value>
        [DataMember(Name = "From", EmitDefaultValue = false)]
        public MailjetEmailRecipient? From { get; init; }

        /// <summary>
        /// Gets or sets the sender.
        /// </summary>
        /// <value>
        /// The sender.
        /// </value>
        [DataMember(Name = "Sender", EmitDefaultValue = false)]
        public MailjetEmailRecipient? Sender { get; init; }

        /// <summary>
        /// Gets or sets to.
        /// </summary>
        /// <value>
        /// To.
        /// </value>
        [DataMember(Name = "To", EmitDefaultValue = false)]
        public MailjetEmailRecipient[]? To { get; init; }

        /// <summary>
        /// Gets or sets the carbon copies.
        /// </summary>
        /// <value>
        /// The carbon copies.
        /// </value>
        [DataMember(Name = "Cc", EmitDefaultValue = false)]
        public MailjetEmailRecipient[]? Cc { get; init; }

        /// <summary>
        /// Gets or sets the blind carbon copies.
        /// </summary>
        /// <value>
        /// The blind carbon copies.
        /// </value>
        [DataMember(Name = "Bcc", EmitDefaultValue = false)]
        public MailjetEmailRecipient[]? Bcc { get; init; }

        /// <summary>
        /// Gets or sets the reply to.
        /// </summary>
        /// <value>
        /// The reply to.
        /// </value>
        [DataMember(Name = "ReplyTo", EmitDefaultValue = false)]
        public MailjetEmailRecipient? ReplyTo { get; init; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        [DataMember(Name = "Subject", EmitDefaultValue = false)]
        public string? Subject { get; init; }

        /// <summary>
        /// Gets or sets the text part.
        /// </summary>
        /// <value>
        /// The text part.
        /// </value>
        [DataMember(Name = "TextPart", EmitDefaultValue = false)]
        public string? TextPart { get; init; }

        /// <summary>
        /// Gets or sets the HTML part.
        /// </summary>
        /// <value>
        /// The HTML part.
        /// </value>
        [DataMember(Name = "HTMLPart", EmitDefaultValue = false)]
        public string? HtmlPart { get; init; }

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>
        /// The attachments.
        /// </value>
        [DataMember(Name = "Attachments", EmitDefaultValue = false)]
        public MailjetEmailAttachment?[]? Attachments { get; init; }

        /// <summary>
        /// Gets or sets the inlined attachments.
        /// </summary>
        /// <value>
        /// The inlined attachments.
        /// </value>
        [DataMember(Name = "InlinedAttachments", EmitDefaultValue = false)]
        public MailjetEmailAttachment?[]? InlinedAttachments { get; init; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        [DataMember(Name = "Priority", EmitDefaultValue = false)]
        public int Priority { get; init; }

        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>
        /// The headers.
        /// </value>
        [DataMember(Name = "Headers", EmitDefaultValue = false)]
        public System.Collections.Generic.IDictionary<string, object?>? Headers { get; init; }

        /// <summary>
        /// Gets or sets the custom identifier.
        /// </summary>
        /// <value>
        /// The custom identifier.
        /// </value>
        [DataMember(Name = "CustomID", EmitDefaultValue = false)]
        public string? CustomID { get; init; }

        /// <summary>
        /// Gets or sets the track opens.
        /// </summary>
        /// <value>
        /// The track opens.
        /// </value>
        [DataMember(Name = "TrackOpens", EmitDefaultValue = false)]
        public string? TrackOpens { get; init; }

        /// <summary>
        /// Gets or sets the track clicks.
        /// </summary>
        /// <value>
        /// The track clicks.
        /// </value>
        [DataMember(Name = "TrackClicks", EmitDefaultValue = false)]
        public string? TrackClicks { get; init; }
    }
}
