using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data
{
    /// <summary>
    /// Network status summary
    /// </summary>
    [Description("Network status summary")]
    [DataContract(Name = "NetworkStatus")]
    public class NetworkStatus
    {
        /// <summary>
        /// Internet connection status
        /// </summary>
        [Description("Internet connection status")]
        [DataMember(Name = "InternetConnectionStatus")]
        public ConnectionStatus InternetConnectionStatus { get; set; }
    }
}
