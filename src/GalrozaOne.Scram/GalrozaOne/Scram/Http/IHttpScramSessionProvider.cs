namespace GalrozaOne.Scram.Http;

/// <summary>
/// Something that handles an HTTP session
/// </summary>
public interface IHttpScramSessionProvider
{
    /// <summary>
    /// News the identifier.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <returns>unique ID</returns>
    string NewID(string? user);

    /// <summary>
    /// Gets the session.
    /// </summary>
    /// <param name="id">The identifier.</param>
    HttpScramServerSession? TryGet(string id);

    /// <summary>
    /// Sets the specified session.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="session">The session.</param>
    void Set(string id, HttpScramServerSession session);
}
