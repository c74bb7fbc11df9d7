using System.ComponentModel;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Security.Secret;
using GalrozaOne.Utility;

/// <summary>
/// Server account related objects
/// </summary>
namespace GalrozaOne.Server.Objects;

/// <summary>
/// Account credential
/// </summary>
[DataContract(Name = "AccountCredential")]
public record AccountCredential
{
    /// <summary>
    /// Clear-text password (do not use this in the future).
    /// </summary>
    [DataMember(Name = "Password", EmitDefaultValue = false)]
    public string? Password { get; init; }

    /// <summary>
    /// Encrypted password.
    /// </summary>
    [DataMember(Name = "InPassword", EmitDefaultValue = false)]
    public InSecret<string>? InPassword { get; init; }

    /// <summary>
    /// Gets the password.
    /// </summary>
    /// <value>The password.</value>
    /// <param name="privateKey"></param>
    public AuthenticationKey? GetPassword(PublicKeyAlgorithm? privateKey)
    {
        // GetData receives the caller's private key, which may be null.
        var password = InPassword?.GetData(privateKey);
        // The encrypted password is preferred; the clear-text Password is used only when
        // InPassword is absent or yields null. The result is converted to AuthenticationKey even
        // when both sources are null.
        return (AuthenticationKey)(password?.ToSecureString() ?? Password.ToSecureString());
    }

    /// <summary>
    /// Authentication key (not the password).
    /// </summary>
    [Description("Obsolete. Use InAuthenticationKey instead")]
    [DataMember(Name = "AuthKey", EmitDefaultValue = false)]
    public InSecret<AuthenticationKey>? AuthKey { get; init; }

    /// <summary>
    /// Authentication key (not the password).
    /// </summary>
    [DataMember(Name = "InAuthenticationKey", EmitDefaultValue = false)]
    public InSecret<AuthenticationKey>? InAuthenticationKey { get; init; }

    /// <summary>
    /// Authentication key (not the password).
    /// </summary>
    [DataMember(Name = "AuthenticationKey", EmitDefaultValue = false)]
    public AuthenticationKey? AuthenticationKey { get; init; }

    /// <summary>
    /// Gets the authentication key.
    /// </summary>
    /// <value>The authentication key.</value>
    /// <param name="privateKey"></param>
    public AuthenticationKey? GetAuthenticationKey(PublicKeyAlgorithm? privateKey)
    {
        var password = InAuthenticationKey?.GetData(privateKey);
        // Fallback order is InAuthenticationKey, then the obsolete AuthKey, then the plain
        // AuthenticationKey, and finally the password, so the encrypted forms take precedence and
        // older payloads carrying only AuthKey or a password still yield a key.
        return password ?? AuthKey?.GetData(privateKey) ?? AuthenticationKey ?? GetPassword(privateKey);
    }
}
