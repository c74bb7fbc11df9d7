using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
///     Selection set options
/// </summary>
[Description("Options for selection set")]
[DataContract(Name = "SelectionSetOptions")]
public record SelectionSetOptions
{
    /// <summary>
    ///     Backup start event value
    /// </summary>
    [Description("User event fired before backup start")]
    [DataMember(Name = "BackupStartEvent", EmitDefaultValue = false)]
    public CustomEvent BackupStartEvent { get; set; } = new();

    /// <summary>
    ///     Backup end event value
    /// </summary>
    [Description("User event fired after backup finished")]
    [DataMember(Name = "BackupEndEvent", EmitDefaultValue = false)]
    public CustomEvent BackupEndEvent { get; set; } = new();

    /// <summary>
    ///     Backup file error event value
    /// </summary>
    [Description("User event fired when an error occurred while sending a file")]
    [DataMember(Name = "BackupFileErrorEvent", EmitDefaultValue = false)]
    public CustomEvent BackupFileErrorEvent { get; set; } = new();

    /// <summary>
    ///     Gets a value indicating whether this instance can run scripts (client).
    /// </summary>
    [Description("Indicates that the agent can run user scripts (events)")]
    [DataMember(Name = "CanRunScripts", EmitDefaultValue = false)]
    public bool? CanRunScripts { get; init; }

    /// <summary>
    ///     Gets a boolean value indicating whether Smart Restore Check is enabled.
    /// </summary>
    [Description("Smart Restore Check enabled")]
    [DataMember(Name = "SRC", EmitDefaultValue = false)]
    public bool SRC { get; init; }

    /// <summary>
    ///     Gets a boolean value indicating whether Smart Restore Check can be changed, that is,
    ///     whether UI will check box or not.
    /// </summary>
    [Description("Indicates whether SRC can be changed")]
    [DataMember(Name = "IsSRCReadOnly", EmitDefaultValue = false)]
    public bool IsSRCReadOnly { get; init; }

    /// <summary>
    ///     Gets a boolean value indicating whether Continuous data protection is enabled.
    /// </summary>
    [Description("Continuous data protected (CDP) enabled")]
    [DataMember(Name = "CDP", EmitDefaultValue = false)]
    public bool CDP { get; set; }

    /// <summary>
    ///     Gets a boolean value indicating whether CDP can be changed.
    /// </summary>
    [Description("Indicates whether SRC can be changed")]
    [DataMember(Name = "IsCDPReadOnly", EmitDefaultValue = false)]
    public bool IsCDPReadOnly { get; init; }
}
