using System.Net;
using System.Security;

namespace GalrozaOne.Security.Credentials;

/// <summary>
/// Network credential whose password is kept as a <see cref="ProtectedString"/> (clear or protected).
/// </summary>
public sealed class ProtectedNetworkCredential : IEquatable<ProtectedNetworkCredential>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectedNetworkCredential"/> class.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="password">The password.</param>
    /// <param name="domain">The domain.</param>
    public ProtectedNetworkCredential(string? userName, ProtectedString? password, string? domain = null)
    {
        UserName = userName;
        Password = password;
        Domain = domain;
    }

    /// <summary>
    /// Gets the name of the user.
    /// </summary>
    public string? UserName { get; }

    /// <summary>
    /// Gets the password.
    /// </summary>
    public ProtectedString? Password { get; }

    /// <summary>
    /// Gets the domain.
    /// </summary>
    public string? Domain { get; }

    /// <summary>
    /// Gets the login: "DOMAIN\user", or the user alone without domain (see <see cref="CredentialNameUtility.SplitLogin"/>).
    /// </summary>
    public string? GetLogin() => string.IsNullOrEmpty(Domain) ? UserName : $"{Domain}\\{UserName}";

    /// <summary>
    /// Gets the network credential, the protected password being unprotected with the given function.
    /// </summary>
    /// <param name="unprotect">Unprotects a protected password.</param>
    public NetworkCredential GetNetworkCredential(Func<byte[], SecureString?> unprotect)
    {
        var password = Password is null ? null
            : Password.IsProtected ? unprotect(Password.GetProtected())
            : Password.GetUnprotected();
        return new NetworkCredential(UserName, password ?? new SecureString(), Domain);
    }

    /// <inheritdoc />
    public bool Equals(ProtectedNetworkCredential? other)
    {
        if (other is null)
            return false;
        return UserName == other.UserName && Domain == other.Domain && Equals(Password, other.Password);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as ProtectedNetworkCredential);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(UserName, Domain);
}
