using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet
{
    /// <summary>
    /// Mailjet bounces statistics
    /// </summary>
    [DataContract(Name = "MailjetBouncesStatistics")]
    public class MailjetBouncesStatistics : IMailjetStatistics<MailjetBounceStatistics>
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
        public MailjetBounceStatistics[]? Data { get; init; }
    }
}
