/*
 * Data contracts describing a selection set for data contract serialization: SelectionSet carries
 * an ID, label, color and a nested SelectionSetOptions, which holds three optional CustomEvent
 * hooks and the SRC and CDP flags with their read-only companions. Every member sets
 * EmitDefaultValue to false, so null references and false flags are left out of the serialized
 * form.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace GalrozaOne.Backup.Api.Data
{
    [DataContract]
    [Description("Defines a selection set with its options")]
    public class SelectionSet
    {
        [DataMember(Name = "ID", EmitDefaultValue = false)]
        [Description("Unique ID")]
        public string ID { get; set; }

        [DataMember(Name = "Label", EmitDefaultValue = false)]
        [Description("Display label")]
        public string Label { get; set; }

        [DataMember(Name = "Color", EmitDefaultValue = false)]
        [Description("Display color")]
        public string Color { get; set; }

        /// <summary>
        /// Null when no options are set; the member is then omitted from output and reads back as
        /// null, so callers must check it before use.
        /// </summary>
        [DataMember(Name = "Options", EmitDefaultValue = false)]
        [Description("Selection set options")]
        public SelectionSetOptions Options { get; set; }
    }

    [DataContract]
    [Description("Options for selection set")]
    public class SelectionSetOptions
    {
        /// <summary>
        /// Each event is optional; a null event is not serialized at all.
        /// </summary>
        [DataMember(Name = "BackupStartEvent", EmitDefaultValue = false)]
        [Description("User event fired before backup start")]
        public CustomEvent BackupStartEvent { get; set; }

        [DataMember(Name = "BackupEndEvent", EmitDefaultValue = false)]
        [Description("User event fired after backup finished")]
        public CustomEvent BackupEndEvent { get; set; }

        [DataMember(Name = "BackupFileErrorEvent", EmitDefaultValue = false)]
        [Description("User event fired when an error occurred while sending a file")]
        public CustomEvent BackupFileErrorEvent { get; set; }

        [DataMember(Name = "SRC", EmitDefaultValue = false)]
        [Description("Smart Restore Check enabled")]
        public bool SRC { get; set; }

        [DataMember(Name = "IsSRCReadOnly", EmitDefaultValue = false)]
        [Description("Indicates whether SRC can be changed")]
        public bool IsSRCReadOnly { get; set; }

        [DataMember(Name = "CDP", EmitDefaultValue = false)]
        [Description("Continuous data protected (CDP) enabled")]
        public bool CDP { get; set; }

        [DataMember(Name = "IsCDPReadOnly", EmitDefaultValue = false)]
        [Description("Indicates whether SRC can be changed")]
        public bool IsCDPReadOnly { get; set; }
    }
}
