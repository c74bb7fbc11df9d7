/*
 * Groups per-runner statistics, keyed by string, with a separate total entry; either member may be
 * null.
 */
namespace GalrozaOne.Server;

using System.Collections.Generic;
using System.Runtime.Serialization;
using GalrozaOne.Server.Objects;

[DataContract]
public record AllRunnersStats
{
    [DataMember(Name = "Runners")] public Dictionary<string, RunnerStats>? Runners { get; set; }

    [DataMember(Name = "Total")] public RunnerStats? Total { get; set; }
}
