using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Posting message result
    /// </summary>
    [DataContract]
    public class MessagingPostResult
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [DataMember]
        public string ID { get; set; }
    }
}
