using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Messaging post contract
    /// </summary>
    [DataContract]
    public class MessagingPost
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        [Description("Uses given ID instead of generating a new one")]
        public string ID { get; set; }
    }
}
