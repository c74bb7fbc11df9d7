using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;

/// <summary>
/// Server account related objects
/// </summary>
namespace GalrozaOne.Server.Objects;

/// <summary>
/// Account nodes: node advertisements appear as a request of one account only.
/// </summary>
[DataContract(Name = "AccountNodes")]
public record AccountNodes
{
    /// <summary>
    /// Account name
    /// </summary>
    [DataMember(Name = "AccountName", EmitDefaultValue = false)]
    public required AccountName AccountName { get; init; }

    /// <summary>
    /// Account nodes
    /// </summary>
    [DataMember(Name = "ServerNodes", EmitDefaultValue = false)]
    public required ServerNodes ServerNodes { get; init; }

    /// <summary>
    /// Account extra nodes inherited from tenant
    /// </summary>
    [DataMember(Name = "ServerNodesInherited", EmitDefaultValue = false)]
    public required bool ServerNodesInherited { get; init; }

    /// <summary>
    /// Whether to publish nodes as one cluster (if more than one server is available).
    /// </summary>
    [DataMember(Name = "SingleCluster", EmitDefaultValue = false)]
    public required bool SingleCluster { get; init; }
}
