using System.ComponentModel;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// A custom event that can be triggered
/// </summary>
[PublicAPI]
[DataContract(Name = "CustomEvent")]
[Description("User-defined event")]
public record CustomEvent
{
    /// <summary>
    /// Gets the command.
    /// </summary>
    [DataMember(Name = "Command", EmitDefaultValue = false), Description("Command to be called. The command is system-specific")]
    public string Command { get; set; }

    /// <summary>
    /// Gets a value indicating whether [ignore result].
    /// </summary>
    [DataMember(Name = "IgnoreResult", EmitDefaultValue = false), Description("Ignore the command result. If disabled (default), the exit 0 is interpreted as success, any other code as an error")]
    public bool IgnoreResult { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    [DataMember(Name = "IsReadOnly", EmitDefaultValue = false)]
    public bool IsReadOnly { get; init; }
}
