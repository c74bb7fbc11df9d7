namespace GalrozaOne.Http.Security;

/// <summary>
/// Account authentication by password checking
/// </summary>
public interface IAccountGetPasswordAuthentication
{
    /// <summary>
    /// Gets user password.
    /// </summary>
    /// <param name="login">The login.</param>
    /// <remarks>
    /// Returning null means user is not valid.
    /// Returning an empty string means user password is unknown.
    /// </remarks>
    string GetPassword(string login);
}
