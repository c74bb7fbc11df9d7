namespace GalrozaOne.Server.Objects;

/// <summary>
/// Origin for allowed space
/// </summary>
public enum AllowedSpaceOrigin
{
    /// <summary>
    /// Strategy origin
    /// </summary>
    Strategy,
    /// <summary>
    /// Parameter origin
    /// </summary>
    Parameter,
    /// <summary>
    /// Inherited strategy
    /// </summary>
    InheritedStrategy
}
