namespace GalrozaOne.Security.Credentials;

/// <summary>
/// Splits and builds login names (DOMAIN\user, user@domain).
/// </summary>
public static class CredentialNameUtility
{
    /// <summary>
    /// Splits the login into domain and user: "DOMAIN\user" (down-level logon), "user@domain" (user principal) or "user" alone.
    /// </summary>
    /// <param name="login">The login.</param>
    /// <returns>Domain (null if none), user and the format that was found</returns>
    public static (string? Domain, string? User, CredentialFormat Format) SplitLogin(this string? login)
    {
        if (login is null)
            return (null, null, CredentialFormat.None);
        var backslash = login.IndexOf('\\');
        if (backslash >= 0)
            return (login[..backslash], login[(backslash + 1)..], CredentialFormat.DownLevelLogon);
        var at = login.LastIndexOf('@');
        if (at >= 0)
            return (login[(at + 1)..], login[..at], CredentialFormat.UserPrincipal);
        return (null, login, CredentialFormat.None);
    }
}
