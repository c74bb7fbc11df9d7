namespace GalrozaOne.Scram.Authentication;

using System;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

/// <summary>
/// Credential, as they should be passed to server
/// </summary>
public class ScramCredential
{
    /// <summary>
    /// The user
    /// </summary>
    private readonly string _user;

    /// <summary>
    /// The password
    /// </summary>
    private readonly ImmutableArray<byte> _password;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScramCredential"/> class.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <param name="password">The password.</param>
    public ScramCredential(string user, string password)
    {
        _user = user;
        // The password is kept as UTF-8 bytes; both constructors end up with the same byte form
        // used for key derivation.
        _password = Encoding.UTF8.GetBytes(password).ToImmutableArray();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ScramCredential"/> class.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <param name="password">The password.</param>
    public ScramCredential(string user, ReadOnlySpan<byte> password)
    {
        _user = user;
        // The span is copied into an immutable array, so later changes to the caller's buffer do
        // not alter the credential.
        _password = password.ToImmutableArray();
    }

    /// <summary>
    /// Gets the user.
    /// </summary>
    /// <value>
    /// The user.
    /// </value>
    public string User => _user;

    /// <summary>
    /// Gets the password.
    /// </summary>
    /// <value>
    /// The password.
    /// </value>
    public ImmutableArray<byte> Password => _password;
}
