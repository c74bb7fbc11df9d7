/*
 * Serializable description of a server: its host name, optional total and available storage sizes,
 * and the storage cluster size in bytes, which defaults to the value of UnitsUtility.KiB(1) when
 * not set otherwise.
 */
using GalrozaOne.Utility;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Objects
{
    [DataContract(Name = "ServerInformation")]
    public record ServerInformation
    {
        [DataMember(Name = "HostName")]
        public string HostName { get; init; }
        [DataMember(Name = "TotalSpace")]
        public long? TotalSpace { get; init; }
        [DataMember(Name = "AvailableSpace")]
        public long? AvailableSpace { get; init; }
        /// <summary>
        /// Gets the storage cluster size, in bytes.
        /// </summary>
        [DataMember(Name = "ClusterSize")]
        [Description("Storage cluster size, in bytes")]
        public int ClusterSize { get; init; } = UnitsUtility.KiB(1);

        public ServerInformation(string hostName)
        {
            HostName = hostName;
        }

        /// <summary>
        /// Lets derived records create an instance without a host name, in which case HostName
        /// stays null.
        /// </summary>
        protected ServerInformation()
        {
        }
    }
}
