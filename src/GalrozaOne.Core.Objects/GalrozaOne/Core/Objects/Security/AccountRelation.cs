using System;

namespace GalrozaOne.Core.Objects.Security;

/// <summary>
/// Account relation
/// </summary>
[Flags]
public enum AccountRelation
{
    /// <summary>
    /// None
    /// </summary>
    None = 0,
    /// <summary>
    /// Self
    /// </summary>
    Self = 1,
    /// <summary>
    /// Direct or indirect descendant
    /// </summary>
    Descendant = 4,
    /// <summary>
    /// Direct or indirect ancestor
    /// </summary>
    Ancestor = 16,

    /// <summary>
    /// Self is 1 and Descendant is 4, so this equals 5; the bits do not overlap, so adding them
    /// works the same as OR.
    /// </summary>
    SelfAndDescendants = Self + Descendant,
    /// <summary>
    /// Self plus Ancestor gives 1 + 16 = 17.
    /// </summary>
    SelfAndAncestors = Self + Ancestor,

    /// <summary>
    /// All together
    /// </summary>
    Any = Self + Descendant + Ancestor,
}
