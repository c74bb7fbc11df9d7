using System.Runtime.Serialization;
using GalrozaOne.Http.Security;

namespace GalrozaOne.Core.Http;

/// <summary>
/// The challenge of the AWS-style authentication: the server sends a session key encrypted with the account's public
/// key, and the client that decrypts it signs its requests with it.
/// </summary>
[DataContract(Name = "AWSAuthenticationChallenge")]
public class AWSAuthenticationChallenge : AuthenticationChallenge
{
    /// <summary>
    /// The fixed challenge that an account without a key pair is sent, and <see cref="NoSecret"/>, the fixed secret
    /// that answers it. The code holds neither value, so none is set here: a missing challenge matches nothing and
    /// the no-secret path fails closed (no such account is authenticated).
    /// </summary>
    public static readonly byte[]? NoSecretChallenge = null;

    /// <summary>
    /// The fixed secret that answers <see cref="NoSecretChallenge"/> (not set, see there).
    /// </summary>
    public static readonly byte[]? NoSecret = null;

    public AWSAuthenticationChallenge(string? account, string id, string? domain)
        : base(account, id, domain)
    {
    }
}
