using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Server.Client.Http;

namespace GalrozaOne.Backup;

/// <summary>
/// Contract names are pinned explicitly, so the serialized form does not follow C# renames.
/// </summary>
[DataContract(Name = "ServiceStatus")]
public class ServiceStatus
{
    [DataMember(Name = "AccountName")]
    public AccountName AccountName { get; set; }

    [DataMember(Name = "DisplayAccountName")]
    public string? DisplayAccountName { get; set; }

    [DataMember(Name = "AccountAuthenticated")]
    public bool AccountAuthenticated { get; set; }

    [DataMember(Name = "AgentVersion")]
    public Version? AgentVersion { get; set; }

    /// <summary>
    /// Details about the agent status. This is mostly used in debugging and log, as
    /// it simply highlights which step the agent is currently performing.
    /// </summary>
    [DataMember(Name = "AgentStatusStep")]
    public AgentStatusStep? AgentStatusStep { get; set; }

    /// <summary>
    /// Null means no server list was reported, which is not the same as an empty list.
    /// </summary>
    [DataMember(Name = "Servers")]
    public IReadOnlyList<PrilanixServerStatus>? Servers { get; set; }

    [DataMember(Name = "ServiceLog")]
    public string? ServiceLog { get; set; }
}
