using System.Net;
using GalrozaOne.Utility;

namespace GalrozaOne.Security.Credentials;

/// <summary>
/// Encapsulates an extension to NetworkCredential to manage upn
/// </summary>
public static class NetworkCredentialExtensions
{
    /// <summary>
    /// Sets the login.
    /// </summary>
    /// <param name="networkCredential">The network credential.</param>
    /// <param name="login">The login.</param>
    public static void SetLogin(this NetworkCredential networkCredential, string login)
    {
        (networkCredential.Domain, networkCredential.UserName, _) = CredentialNameUtility.SplitLogin(login);
    }

    /// <summary>
    /// Gets the login.
    /// </summary>
    /// <param name="networkCredential">The network credential.</param>
    /// <returns></returns>
    public static string? GetLogin(this NetworkCredential networkCredential)
    {
        // Reads Domain once, then hands off to the string overload so both paths share the same
        // formatting rules.
        var domain = networkCredential.Domain;
        return GetLogin(networkCredential.UserName, domain);
    }

    /// <summary>
    /// Gets the login.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="domain">The domain.</param>
    /// <returns></returns>
    public static string? GetLogin(this string userName, string? domain)
    {
        // With no domain the bare user name is the login; null and empty domains are treated
        // alike.
        if (domain.IsNullOrEmpty())
            return userName;
        if (domain!.IsDomainName())
            return domain!.GetUpnName(userName);
        return string.Format("{1}\\{0}", userName, domain);
    }

    /// <summary>
    /// Gets the UPN name (user@domain).
    /// </summary>
    /// <param name="networkCredential">The network credential.</param>
    /// <returns></returns>
    public static string? GetUpnName(this NetworkCredential networkCredential)
    {
        // Only a real domain name yields "user@domain"; otherwise the user name is returned alone
        // and a flat domain is dropped.
        if (networkCredential.IsDomainUser())
            return networkCredential.BuildUpnName();
        return networkCredential.UserName;
    }

    /// <summary>
    /// Gets the UPN name (user@domain).
    /// </summary>
    /// <param name="networkCredential">The network credential.</param>
    /// <returns></returns>
    private static string BuildUpnName(this NetworkCredential networkCredential) => networkCredential.Domain.GetUpnName(networkCredential.UserName);

    /// <summary>
    /// Gets the UPN name (user@domain).
    /// </summary>
    /// <param name="domain">The domain.</param>
    /// <param name="userName">Name of the user.</param>
    /// <returns></returns>
    private static string GetUpnName(this string domain, string? userName) => userName + "@" + domain;

    /// <summary>
    /// Determines whether this network credential is domain user.
    /// </summary>
    /// <param name="networkCredential">The network credential.</param>
    /// <returns></returns>
    private static bool IsDomainUser(this NetworkCredential networkCredential) => networkCredential.Domain.IsDomainName();

    /// <summary>
    /// Determines whether this string is a domain name.
    /// </summary>
    /// <param name="domainName">Name of the domain.</param>
    /// <returns></returns>
    private static bool IsDomainName(this string domainName)
    {
        if (domainName.Contains("."))
            return !IPAddress.TryParse(domainName, out var ip);
        return false;
    }

    /// <summary>
    /// Gets the UPN domain.
    /// </summary>
    /// <param name="networkCredential">The network credential.</param>
    /// <returns></returns>
    public static string? GetUpnDomain(this NetworkCredential networkCredential)
    {
        // Returns null for real domain names, since they are carried in the UPN; only a flat or
        // IP-like domain is returned.
        if (networkCredential.IsDomainUser())
            return null;
        return networkCredential.Domain;
    }
}
