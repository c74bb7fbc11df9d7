using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Smart Restore Check global settings
    /// </summary>
    [Description("Smart Restore Check global settings")]
    [DataContract]
    public class SRCSettings
    {
        /// <summary>
        /// When enabled, the SRC focuses on file latest versions and does not check previous versions
        /// </summary>
        [DataMember]
        [Description("When enabled, the SRC focuses on file latest versions and does not check previous versions")]
        public bool CheckOnlyLatestVersion { get; set; }

        /// <summary>
        /// Sets whether CheckOnlyLatestVersion value is read-only
        /// </summary>
        [DataMember]
        public bool IsCheckOnlyLatestVersionReadOnly { get; set; }

        /// <summary>
        /// When enabled, if SRC finds an invalid version, it checks the other versions of the same file until it finds a valid one
        /// </summary>
        [DataMember]
        [Description("When enabled, if SRC finds an invalid version, it checks the other versions of the same file until it finds a valid one")]
        public bool FindValidNeighborVersions { get; set; }

        /// <summary>
        /// Sets whether FindValidNeighboorVersions value is read-only
        /// </summary>
        [DataMember]
        public bool IsFindValidNeighboorVersionsReadOnly { get; set; }
    }
}
