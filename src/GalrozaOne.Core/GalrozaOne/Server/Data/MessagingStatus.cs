using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Status container
    /// </summary>
    [DataContract]
    public class MessagingStatus
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [Description("Indicates whether the chat support is configured")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [Description("Indicates wheter support is connected")]
        public bool IsConnected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is available; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [Description("Indicates wheter support is present (not idle)")]
        public bool IsAvailable { get; set; }
    }
}
