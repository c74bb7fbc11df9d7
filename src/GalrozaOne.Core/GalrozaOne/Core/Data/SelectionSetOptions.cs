using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Options for selection set
    /// </summary>
    [Description("Options for selection set")]
    [DataContract]
    public class SelectionSetOptions
    {
        /// <summary>
        /// User event fired before backup start
        /// </summary>
        [DataMember(Name = "BackupStartEvent", EmitDefaultValue = false)]
        [Description("User event fired before backup start")]
        public CustomEvent BackupStartEvent { get; set; }

        /// <summary>
        /// User event fired after backup finished
        /// </summary>
        [DataMember(Name = "BackupEndEvent", EmitDefaultValue = false)]
        [Description("User event fired after backup finished")]
        public CustomEvent BackupEndEvent { get; set; }

        /// <summary>
        /// User event fired when an error occurred while sending a file
        /// </summary>
        [DataMember(Name = "BackupFileErrorEvent", EmitDefaultValue = false)]
        [Description("User event fired when an error occurred while sending a file")]
        public CustomEvent BackupFileErrorEvent { get; set; }

        /// <summary>
        /// Smart Restore Check enabled
        /// </summary>
        [DataMember(Name = "SRC", EmitDefaultValue = false)]
        [Description("Smart Restore Check enabled")]
        public bool SRC { get; set; }

        /// <summary>
        /// Indicates whether SRC can be changed
        /// </summary>
        [DataMember(Name = "IsSRCReadOnly", EmitDefaultValue = false)]
        [Description("Indicates whether SRC can be changed")]
        public bool IsSRCReadOnly { get; set; }

        /// <summary>
        /// Continuous data protected (CDP) enabled
        /// </summary>
        [DataMember(Name = "CDP", EmitDefaultValue = false)]
        [Description("Continuous data protected (CDP) enabled")]
        public bool CDP { get; set; }

        /// <summary>
        /// Indicates whether CDP can be changed
        /// </summary>
        [DataMember(Name = "IsCDPReadOnly", EmitDefaultValue = false)]
        [Description("Indicates whether SRC can be changed")]
        public bool IsCDPReadOnly { get; set; }
    }
}
