using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data
{
    /// <summary>
    /// Custom event managed by user
    /// </summary>
    [DataContract]
    [Description("User-defined event")]
    public class CustomEvent
    {
        /// <summary>
        /// Event action (command line)
        /// </summary>
        [DataMember(Name = "Command", EmitDefaultValue = false)]
        [Description("Command to be called. The command is system-specific")]
        public string Command { get; set; }

        /// <summary>
        /// Event action result will be ignored
        /// </summary>
        [DataMember(Name = "IgnoreResult", EmitDefaultValue = false)]
        [Description("Ignore the command result. If disabled (default), the exit 0 is interpreted as success, any other code as an error")]
        public bool IgnoreResult { get; set; }

        /// <summary>
        /// Event action can be modified (added, edited, removed)
        /// </summary>
        [DataMember(Name = "IsReadOnly", EmitDefaultValue = false)]
        public bool IsReadOnly { get; set; }
    }
}
