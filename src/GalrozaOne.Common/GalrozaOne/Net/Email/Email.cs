using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using GalrozaOne.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Email
{
    /// <summary>
    /// A mail, as represented to outside world
    /// </summary>
    [DataContract(Name = "Email")]
    public class Email
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        [DataMember(Name = "ID")]
        public string ID { get; init; }
        /// <summary>
        /// Sender address
        /// </summary>
        [DataMember(Name = "SenderAddress")]
        public string SenderAddress { get; init; }

        /// <summary>
        /// Sender name
        /// </summary>
        [DataMember(Name = "SenderName")]
        public string SenderName { get; init; }

        /// <summary>
        /// Reply to address
        /// </summary>
        [DataMember(Name = "ReplyToAddress")]
        public string ReplyToAddress { get; init; }

        /// <summary>
        /// To
        /// </summary>
        [DataMember(Name = "To")]
        public string[] To { get; init; }

        /// <summary>
        /// Priority
        /// </summary>
        [DataMember(Name = "Priority")]
        public MailPriority Priority { get; init; }

        /// <summary>
        /// Subject
        /// </summary>
        [DataMember(Name = "Subject")]
        public string Subject { get; init; }

        /// <summary>
        /// Is body HTML?
        /// </summary>
        [DataMember(Name = "IsBodyHtml")]
        public bool IsBodyHtml { get; init; }

        /// <summary>
        /// Body itself.
        /// </summary>
        [DataMember(Name = "Body")]
        public string Body { get; init; }

        /// <summary>
        /// Gets the target addresses.
        /// </summary>
        /// <value>
        /// The target addresses.
        /// </value>
        public IEnumerable<string> TargetAddresses => SplitAddresses(To);

        /// <summary>
        /// Gets the target mail addresses.
        /// </summary>
        /// <value>
        /// The target mail addresses.
        /// </value>
        public IEnumerable<MailAddress> TargetMailAddresses => SplitMailAddresses(To);

        /// <summary>
        /// Gets the attachments.
        /// </summary>
        [DataMember(Name = "Attachments")]
        public EmailAttachment[] Attachments { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Email"/> class.
        /// </summary>
        /// <param name="senderAddress">The sender address.</param>
        /// <param name="senderName">Name of the sender.</param>
        /// <param name="replyToAddress">The reply to address.</param>
        /// <param name="to">To.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="isBodyHtml">if set to <c>true</c> [is body HTML].</param>
        /// <param name="body">The body.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="attachments">The attachments.</param>
        public Email(string senderAddress, string senderName, string replyToAddress, string[] to, string subject, bool isBodyHtml, string body, MailPriority priority = MailPriority.Normal, params EmailAttachment[] attachments)
        {
            // Values are stored as given; To may still hold several addresses per entry, split
            // later by SplitAddresses.
            SenderAddress = senderAddress;
            SenderName = senderName;
            ReplyToAddress = replyToAddress;
            To = to;
            Priority = priority;
            Subject = subject;
            IsBodyHtml = isBodyHtml;
            Body = body;
            Attachments = attachments;
            // Six random bytes in Base64 give an eight-character nonce, so the ID looks like
            // "<AbCdEfGh-sender@host>".
            var nonce = RandomGenerator.GenerateBytes(6).ToBase64String();
            ID = $"<{nonce}-{senderAddress}>";
        }

        /// <summary>
        /// Commas and semicolons both separate addresses inside a single To entry.
        /// </summary>
        private static readonly char[] _addressSeparators = [',', ';'];

        /// <summary>
        /// Splits the addresses.
        /// </summary>
        /// <param name="to">To.</param>
        /// <returns></returns>
        public static IReadOnlyCollection<string>? SplitAddresses(string[]? to)
        {
            // Returns the bare addresses without display names, in the same order as
            // SplitMailAddresses.
            IReadOnlyCollection<MailAddress>? recipients = SplitMailAddresses(to);
            if (recipients == null) return null;
            return recipients.Select(recipient => recipient.Address).Read();
        }

        /// <summary>
        /// Splits the addresses.
        /// </summary>
        /// <param name="to">To.</param>
        /// <returns></returns>
        public static IReadOnlyCollection<MailAddress>? SplitMailAddresses(string[]? to)
        {
            // A null array gives null rather than an empty collection; callers must handle both.
            if (to == null) return null;
            return to.SelectMany(x => x.SplitLines())
                .SelectMany(x => x.Split(_addressSeparators))
                .Select(x => MailAddress.TryCreate(x, out MailAddress? address) ? address : null)
                .WhereNonNull()
                .Read();
        }

        /// <summary>
        /// With...
        /// </summary>
        /// <param name="senderAddress">The sender address.</param>
        /// <param name="senderName">Name of the sender.</param>
        public Email WithSender(string senderAddress, string? senderName = null)
        {
            // A null name keeps the current sender name; an empty string replaces it.
            senderName ??= SenderName;
            // The constructor makes a new nonce ID, so the initializer then restores the original
            // ID to keep the same message identity.
            return new Email(senderAddress, senderName, ReplyToAddress, To, Subject, IsBodyHtml, Body, Priority, Attachments) { ID = ID };
        }

        /// <summary>
        /// With...
        /// </summary>
        /// <param name="subject">The subject.</param>
        public Email WithSubject(string subject)
        {
            // Same as WithSender: the ID is carried over so the copy keeps the same message
            // identity.
            return new Email(SenderAddress, SenderName, ReplyToAddress, To, subject, IsBodyHtml, Body, Priority, Attachments) { ID = ID };
        }
    }

    /// <summary>
    /// Email attachment
    /// </summary>
    [DataContract(Name = "EmailAttachment")]
    public class EmailAttachment
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; init; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        [DataMember(Name = "Type")]
        public string Type { get; init; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        [DataMember(Name = "Data")]
        public byte[] Data { get; init; }

        /// <summary>
        /// Gets or sets the content identifier.
        /// </summary>
        /// <value>The content identifier.</value>
        [DataMember(Name = "ContentID", EmitDefaultValue = false)]
        public string? ContentID { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailAttachment"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="data">The data.</param>
        /// <param name="contentID">The content identifier.</param>
        public EmailAttachment(string name, string type, byte[] data, string? contentID = null)
        {
            Name = name;
            Type = type;
            Data = data;
            ContentID = contentID;
        }
    }
}
