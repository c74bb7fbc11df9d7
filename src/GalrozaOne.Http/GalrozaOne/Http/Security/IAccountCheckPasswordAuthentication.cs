namespace GalrozaOne.Http.Security;

/// <summary>
/// Account authentication by password checking
/// </summary>
public interface IAccountCheckPasswordAuthentication
{
    /// <summary>
    /// Checks the password.
    /// </summary>
    /// <param name="login">The login.</param>
    /// <param name="password">The password.</param>
    /// <param name="secureTransport">If <c>true</c>, the password has been transmitted through a secure channel (PKI-protected).</param>
    bool CheckPassword(string login, string password, bool secureTransport);
}
