namespace GalrozaOne.Server.Client;

/// <summary>
/// How server nodes are ordered when looking for a service.
/// </summary>
public enum BalancingType
{
    /// <summary>
    /// The nodes in their given order.
    /// </summary>
    None,

    /// <summary>
    /// Any node, local ones first.
    /// </summary>
    Any,

    /// <summary>
    /// Only the nodes that serve storage.
    /// </summary>
    Storage,
}
