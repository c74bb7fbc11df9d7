using System;

namespace GalrozaOne.Core.Objects.Security;

/// <summary>
/// Desired/acceptable account relation
/// </summary>
[Flags]
public enum RequestedAccountRelation
{
    /// <summary>
    /// Self
    /// </summary>
    None = 0,
    Self = 1,
    /// <summary>
    /// Direct or indirect descendant
    /// </summary>
    Descendants = 4,
    /// <summary>
    /// Direct or indirect ancestor
    /// </summary>
    Ancestors = 16,

    /// <summary>
    /// Self + Descendant
    /// </summary>
    SelfAndDescendants = Self + Descendants,
    /// <summary>
    /// Self + Ancestor
    /// </summary>
    SelfAndAncestors = Self + Ancestors,

    /// <summary>
    /// All together
    /// </summary>
    Any = Self + Descendants + Ancestors,

    // Delegate to descendant account
    Delegates = 1 << 5,
}
