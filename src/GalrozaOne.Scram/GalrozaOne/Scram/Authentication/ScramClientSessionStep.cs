namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// Valid SCRAM steps
/// </summary>
public enum ScramClientSessionStep
{
    /// <summary>
    /// Expecting server's first
    /// </summary>
    ServerDefault,
    /// <summary>
    /// Expecting server's first
    /// </summary>
    ServerFirst,
    /// <summary>
    /// Expecting server's final
    /// </summary>
    ServerFinal,
    /// <summary>
    /// Authenticated
    /// </summary>
    Authenticated,
    /// <summary>
    /// Not authenticated
    /// </summary>
    NotAuthenticated,
}
