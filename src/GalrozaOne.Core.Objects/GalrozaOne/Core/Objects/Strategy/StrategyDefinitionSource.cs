namespace GalrozaOne.Core.Objects.Strategy;

/// <summary>
/// Strategy origin
/// </summary>
public enum StrategyDefinitionSource
{
    /// <summary>
    /// From keyrings ("real" definition)
    /// </summary>
    Keyrings,
    /// <summary>
    /// Default embedded definition
    /// </summary>
    Default,
    /// <summary>
    /// From command line
    /// </summary>
    Parameters,
    /// <summary>
    /// From branding
    /// </summary>
    Branding,
    /// <summary>
    /// Debug mode
    /// </summary>
    Debug,
}
