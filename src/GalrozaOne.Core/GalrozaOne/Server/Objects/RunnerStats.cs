using System.Runtime.Serialization;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// Runner stats
/// </summary>
[DataContract(Name = "RunnerStats")]
public record RunnerStats
{
    /// <summary>
    /// Gets the count of running processes.
    /// </summary>
    /// <value>
    /// The running.
    /// </value>
    [DataMember(Name = "running")]
    public uint Running { get; init; }

    /// <summary>
    /// Gets the limit.
    /// </summary>
    /// <value>
    /// The limit.
    /// </value>
    [DataMember(Name = "limit")]
    public uint Limit { get; init; }
}
