/*
 * Reports facts about the running agent: installed anti-viruses, elevation, and whether it may
 * shut the host down.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Objects;

[DataContract(Name = nameof(AgentInformation))]
public record AgentInformation
{
    /// <summary>
    /// Gets or sets the anti viruses.
    /// </summary>
    /// <value>
    /// The anti viruses.
    /// </value>
    [Description("Installed anti-viruses")]
    [DataMember(Name = nameof(AntiViruses))]
    public IReadOnlyList<string>? AntiViruses { get; init; }

    [Description("Indicates that the agent runs elevated")]
    [DataMember(Name = nameof(IsElevated))]
    public bool IsElevated { get; init; }

    /// <summary>
    /// Null is omitted on output while false is still written, unlike IsElevated, which is always
    /// emitted.
    /// </summary>
    [Description("Indicates that the agent can shutdown the host")]
    [DataMember(Name = nameof(CanShutdown), EmitDefaultValue = false)]
    public bool? CanShutdown { get; init; }
}
