using System.Net;
using System.Security;
using System.Security.Principal;
using GalrozaOne.Utility;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// Encapsulates a password credential
/// </summary>
public class PasswordCredential : ICredential, IIdentity, ICredentialsSet
{
    /// <summary>
    /// Gets the name of this credential or identity in the form of an e-mail address
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name => NetworkCredentialExtensions.GetLogin(UserName, Domain);

    /// <summary>
    /// Gets the type of the authentication.
    /// </summary>
    /// <value>
    /// The type of the authentication.
    /// </value>
    public string? AuthenticationType => "Password";

    /// <summary>
    /// Gets a value indicating whether this <see cref="PasswordCredential" /> is authenticated.
    /// </summary>
    /// <value>
    ///   <c>true</c> if authenticated; otherwise, <c>false</c>.
    /// </value>
    public bool IsAuthenticated => false;

    /// <summary>
    /// Gets the name of the user.
    /// </summary>
    /// <value>
    /// The name of the user.
    /// </value>
    public string UserName { get; }

    /// <summary>
    /// Gets the domain.
    /// </summary>
    /// <value>
    /// The domain.
    /// </value>
    public string? Domain { get; }

    /// <summary>
    /// Gets the secure password.
    /// </summary>
    /// <value>
    /// The secure password.
    /// </value>
    public SecureString SecurePassword { get; }

    /// <summary>
    /// Gets the password as string (use with circumspection)
    /// </summary>
    /// <value>
    /// The password.
    /// </value>
    public string Password => SecurePassword.ToInsecureString();

    /// <summary>
    /// Gets the expires on.
    /// </summary>
    /// <value>
    /// The expires on.
    /// </value>
    public DateTime? ExpiresOn { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PasswordCredential"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="securePassword">The secure password.</param>
    /// <param name="domain">The domain.</param>
    /// <param name="expiresOn">The expires on.</param>
    public PasswordCredential(string name, SecureString securePassword, string? domain = null, DateTime? expiresOn = default)
    {
        // The name is stored as given and is not split, so a "user@domain" name stays whole in
        // UserName while Domain stays null unless passed.
        UserName = name;
        // Keeps a reference to the caller's SecureString; disposing it elsewhere also affects this
        // credential.
        SecurePassword = securePassword;
        Domain = domain;
        ExpiresOn = expiresOn;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PasswordCredential"/> class.
    /// </summary>
    /// <param name="networkCredential">The network credential.</param>
    /// <param name="expiresOn">The expires on.</param>
    public PasswordCredential(NetworkCredential networkCredential, DateTime? expiresOn = default)
    {
        // Copies the parts separately; the expiry does not come from the NetworkCredential and
        // must be passed in.
        UserName = networkCredential.UserName;
        SecurePassword = networkCredential.SecurePassword;
        Domain = networkCredential.Domain;
        ExpiresOn = expiresOn;
    }

    /// <summary>
    /// Gets the credentials for the specified path
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="typePreselect">The pre-select.</param>
    /// <returns>
    /// A credential maybe derived from the current one
    /// </returns>
    public ICredential? GetCredential(EntryPath path, Type? typePreselect = null) => this;

    /// <summary>
    /// Performs an implicit conversion from <see cref="NetworkCredential"/> to <see cref="PasswordCredential"/>.
    /// </summary>
    /// <param name="networkCredential">The network credential.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    public static implicit operator PasswordCredential?(NetworkCredential? networkCredential) => networkCredential == null ? null : new PasswordCredential(networkCredential);

    /// <summary>
    /// Performs an implicit conversion from <see cref="PasswordCredential"/> to <see cref="NetworkCredential"/>.
    /// </summary>
    /// <param name="passwordCredential">The password credential.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    public static implicit operator NetworkCredential?(PasswordCredential? passwordCredential) => passwordCredential == null ? null : new NetworkCredential(passwordCredential.UserName, passwordCredential.SecurePassword, passwordCredential.Domain);

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        // Equality needs the same user, password and domain; the expiry is ignored, so credentials
        // that differ only by expiry are equal.
        if (!(obj is PasswordCredential other))
            return false;
        // The password is compared with SecureEquals, and not through the Password string
        // property.
        return UserName.SafeEquals(other.UserName) && SecurePassword.SecureEquals(other.SecurePassword) && Domain.SafeEquals(other.Domain);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
        => UserName.GetSafeHashCode() ^ Domain.GetSafeHashCode();
}
