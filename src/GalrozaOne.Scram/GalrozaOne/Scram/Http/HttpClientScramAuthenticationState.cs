using GalrozaOne.Scram.Authentication;

namespace GalrozaOne.Scram.Http;

/// <summary>
/// The state that client has, when authenticating to a server.
/// </summary>
public record HttpClientScramAuthenticationState
{
    /// <summary>
    /// Gets the current authentication session - can be <c>null</c> when authentication hasn't started.
    /// </summary>
    /// <value>
    /// The session.
    /// </value>
    public ScramClientSession? Session { get; init; }

    /// <summary>
    /// Gets the session ID.
    /// </summary>
    /// <value>
    /// The session ID.
    /// </value>
    public string? SessionID { get; init; }

    /// <summary>
    /// Gets the algorithm.
    /// </summary>
    /// <value>
    /// The algorithm.
    /// </value>
    public string? Algorithm { get; init; }

    /// <summary>
    /// Gets the realm.
    /// </summary>
    /// <value>
    /// The realm.
    /// </value>
    public string? Realm { get; init; }

    /// <summary>
    /// Gets a value indicating whether this instance is authenticated (can be undetermined).
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is authenticated; otherwise, <c>false</c>; can be <c>null</c> when unknown.
    /// </value>
    public bool? IsAuthenticated => Session?.IsAuthenticated;

    /// <summary>
    /// Gets authorization header tokens (direct output from client session).
    /// </summary>
    /// <value>
    /// The authorization.
    /// </value>
    public IReadOnlyCollection<string>? Authorization { get; init; }
}
