using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// EMail data
    /// </summary>
    [DataContract]
    public class Email
    {
        /// <summary>
        /// Gets or sets the sender email.
        /// </summary>
        /// <value>
        /// The sender email.
        /// </value>
        [DataMember(Name = "SenderAddress")]
        public string SenderAddress { get; set; }
        /// <summary>
        /// Gets or sets the name of the sender.
        /// </summary>
        /// <value>
        /// The name of the sender.
        /// </value>
        [DataMember(Name = "SenderName")]
        public string SenderName { get; set; }
        /// <summary>
        /// Gets or sets the reply-to address.
        /// </summary>
        /// <value>
        /// The reply-to address.
        /// </value>
        [DataMember(Name = "ReplyToAddress")]
        public string ReplyToAddress { get; set; }
        /// <summary>
        /// Target addresses, as a string, properly split into strings
        /// </summary>
        /// <value>
        /// The SMTP addresses.
        /// </value>
        [XmlArrayItem("Target")]
        [DataMember(Name = "XmlArrayIte", EmitDefaultValue = false)]
        public string[] To_Misspelled { get; set; }
        /// <summary>
        /// Targets, from the old "To" model
        /// </summary>
        /// <value>
        /// To.
        /// </value>
        [XmlArrayItem("Target")]
        [DataMember(Name = "To")]
        public string[] To { get; set; }
        /// <summary>
        /// Mail priority, Normal, High...
        /// </summary>
        [DataMember(Name = "Priority")]
        public MailPriority Priority { get; set; }
        /// <summary>
        /// Subject.
        /// </summary>
        [DataMember(Name = "Subject")]
        public string Subject { get; set; }
        /// <summary>
        /// Whether the body is an HTML one or not.
        /// </summary>
        [DataMember(Name = "IsBodyHtml")]
        public bool IsBodyHtml { get; set; }
        /// <summary>
        /// Body of the mail.
        /// </summary>
        [DataMember(Name = "Body")]
        public string Body { get; set; }

        /// <summary>
        /// Gets the target addresses.
        /// </summary>
        /// <value>
        /// The target addresses.
        /// </value>
        public IEnumerable<string> TargetAddresses
        {
            get
            {
                var targetAddresses = new List<string>();
                // Both arrays are used and simply joined, To_Misspelled first, with no removal of
                // duplicates. A null entry inside either array makes SplitSemicolons throw.
                if (To_Misspelled != null)
                    targetAddresses.AddRange(To_Misspelled.SelectMany(SplitSemicolons));
                if (To != null)
                    targetAddresses.AddRange(To.SelectMany(SplitSemicolons));
                return targetAddresses;
            }
        }

        /// <summary>
        /// The semicolon split
        /// </summary>
        private static readonly char[] semicolonSplit = new[] { ';' };

        /// <summary>
        /// Splits the semicolons.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private static IEnumerable<string> SplitSemicolons(string s)
        {
            // RemoveEmptyEntries drops only the empty pieces between semicolons. Pieces made of
            // spaces are kept and become empty strings after Trim. For example, "a@x; ;b@x" yields
            // "a@x", "", "b@x".
            var addresses = s.Split(semicolonSplit, StringSplitOptions.RemoveEmptyEntries);
            return addresses.Select(a => a.Trim());
        }

        /// <summary>
        /// Gets the attachments.
        /// </summary>
        /// <value>
        /// The attachments.
        /// </value>
        [DataMember(Name = "Attachments")]
        public EmailAttachment[] Attachments { get; set; }
    }
}
