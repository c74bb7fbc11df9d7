using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// A history of current messaging
    /// </summary>
    [DataContract]
    public class MessagingHistory
    {
        /// <summary>
        /// The messages
        /// </summary>
        [DataMember]
        public MessagingHistoryLine[] Lines { get; set; }
    }
}
