namespace GalrozaOne.Server.Objects;

/// <summary>
/// Allowed space origin for an account
/// </summary>
public enum AllowedSpaceOrigin
{
    /// <summary>
    /// Space declared by strategy
    /// </summary>
    Strategy,
    /// <summary>
    /// User parameter
    /// </summary>
    Parameter,
    /// <summary>
    /// Computed from inherited strategies
    /// </summary>
    InheritedStrategy,
}
