using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet
{
    /// <summary>
    /// Mailjet destination
    /// https://dev.mailjet.com/guides/?shell#parameters
    /// </summary>
    [DataContract(Name = "MailjetEmailRecipient")]
    public class MailjetEmailRecipient
    {
        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        [DataMember(Name = "Email", EmitDefaultValue = false)]
        public string? Email { get; init; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember(Name = "Name", EmitDefaultValue = false)]
        public string? Name { get; init; }
    }
}
