using GalrozaOne.Core.Api;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Network related objects
    /// </summary>
    [Description("Network status summary")]
    [DataContract]
    public class NetworkStatus
    {
        /// <summary>
        /// Gets or sets the internet connection status.
        /// </summary>
        /// <value>
        /// The internet connection status.
        /// </value>
        [Description("Internet connection status")]
        [DataMember]
        public ConnectionStatus InternetConnectionStatus { get;set; }
    }
}
