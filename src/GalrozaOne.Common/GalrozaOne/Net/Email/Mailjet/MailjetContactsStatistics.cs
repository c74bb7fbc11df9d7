using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet
{
    /// <summary>
    /// Mailjet contacts statistics
    /// </summary>
    [DataContract(Name = "MailjetContactsStatistics")]
    public class MailjetContactsStatistics : IMailjetStatistics<MailjetContactStatistics>
    {
        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        [DataMember(Name = "Count")]
        public int Count { get; init; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        [DataMember(Name = "Data")]
        public MailjetContactStatistics[]? Data { get; init; }
    }
}
