using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// A custom event
    /// </summary>
    [System.ComponentModel.Description("User-defined event")]
    [DataContract]
    public class CustomEvent
    {
        /// <summary>
        /// The command
        /// </summary>
        private string _command;
        /// <summary>
        /// Ignore the command result
        /// </summary>
        private bool _ignoreResult;
        /// <summary>
        /// Read-only
        /// </summary>
        private bool _isReadOnly;

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        [System.ComponentModel.Description("Command to be called. The command is system-specific")]
        [DataMember(Name = "Command",EmitDefaultValue = false)]
        public string Command { get => _command; set => _command = value; }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore exit code.
        /// </summary>
        /// <value>
        ///   <c>true</c> if ignore exit code; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.Description("Ignore the command result. If disabled (default), the exit 0 is interpreted as success, any other code as an error")]
        [DataMember(Name = "IgnoreResult", EmitDefaultValue = false)]
        public bool IgnoreResult { get => _ignoreResult; set => _ignoreResult = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CustomEvent"/> is read-only.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this <see cref="CustomEvent"/> is read-only; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsReadOnly", EmitDefaultValue = false)]
        public bool IsReadOnly { get => _isReadOnly; set => _isReadOnly = value; }
    }
}
