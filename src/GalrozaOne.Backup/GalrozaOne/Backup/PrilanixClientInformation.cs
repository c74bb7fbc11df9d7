/*
 * Describes the agent's account, server nodes and their statuses, proxy and certificate settings,
 * credentials and agent details, as returned by the agent API's information endpoint.
 */
using System.Collections.Immutable;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Http;

namespace GalrozaOne.Backup;

[DataContract(Name = "PrilanixClientInformation")]
public record PrilanixClientInformation
{
    [DataMember(Name = "AccountName")]
    public AccountName AccountName { get; init; }

    [DataMember(Name = "DisplayAccountName")]
    public string DisplayAccountName { get; init; }

    [DataMember(Name = "ServerNodes")]
    public ImmutableArray<ServerNode> ServerNodes { get; init; }

    [DataMember(Name = "ServerStatus")]
    public ImmutableArray<PrilanixServerStatus> ServerStatus { get; init; }

    [DataMember(Name = "Proxy")]
    public string[] Proxy { get; init; }

    [DataMember(Name = "AllowInvalidCertificate")]
    public bool AllowInvalidCertificate { get; init; }

    [DataMember(Name = "PrivateKeyCredential")]
    public PrivateKeyCredential PrivateKeyCredential { get; init; }

    /// <summary>
    /// This member has a setter rather than init, so it can be assigned after construction, and
    /// doing so changes which credential Credential yields.
    /// </summary>
    [DataMember(Name = "CoreAuthenticationKey")]
    public CoreAuthenticationKey? CoreAuthenticationKey { get; set; }

    /// <summary>
    /// Returns the core authentication key if one is set, and falls back to the private key
    /// credential only when it is null. It has no DataMember, so it is computed on read and not
    /// serialized.
    /// </summary>
    public ICredential Credential => CoreAuthenticationKey ?? (ICredential)PrivateKeyCredential;

    [DataMember(Name = "Agent")]
    public ClientInformation Agent { get; init; }

    [DataMember(Name = "AgentCores")]
    public int? AgentCores { get; init; }

    [DataMember(Name = "CanUnconfigureAccount")]
    public bool CanUnconfigureAccount { get; init; }
}
