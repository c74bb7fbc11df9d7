using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// A line of messaging history
    /// </summary>
    [DataContract]
    public class MessagingHistoryLine
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [DataMember]
        public string ID { get; set; }
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MessagingHistoryLine"/> is sent.
        /// </summary>
        /// <value>
        ///   <c>true</c> if sent; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [Description("Indicates if the message was sent (true) or received (false)")]
        public bool Sent { get; set; }
    }
}
