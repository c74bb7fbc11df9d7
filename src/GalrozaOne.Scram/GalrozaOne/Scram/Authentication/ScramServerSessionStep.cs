namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// Valid SCRAM steps
/// </summary>
public enum ScramServerSessionStep
{
    /// <summary>
    /// Expecting client's first
    /// </summary>
    ClientFirstMessage,
    /// <summary>
    /// Expecting client's final
    /// </summary>
    ClientFinalMessage,
    /// <summary>
    /// Authenticated
    /// </summary>
    Authenticated,
    /// <summary>
    /// Not authenticated
    /// </summary>
    NotAuthenticated,
}
