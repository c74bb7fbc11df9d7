using System.Net;
using System.Runtime.Serialization;

namespace GalrozaOne.Security;

/// <summary>
/// <see cref="NetworkCredential"/> that can be serialized.
/// </summary>
[DataContract(Name = "SerializableNetworkCredential")]
public class SerializableNetworkCredential
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SerializableNetworkCredential"/> class.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="password">The password.</param>
    /// <param name="domain">The domain.</param>
    /// <param name="expiry">The credentials expiry</param>
    public SerializableNetworkCredential(string userName, string password, string? domain = null, DateTime? expiry = null)
    {
        // The values are stored as given; the constructor does not validate userName or password.
        SerializableUserName = userName;
        SerializablePassword = password;
        SerializableDomain = domain;
        // Expiry is only carried here; it is not checked during conversion to NetworkCredential.
        Expiry = expiry;
    }

    /// <summary>
    /// Gets or sets the domain.
    /// </summary>
    /// <value>
    /// The domain.
    /// </value>
    [DataMember(Name = "Domain")]
    public string? SerializableDomain { get; init; }

    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>
    /// The name of the user.
    /// </value>
    [DataMember(Name = "UserName")]
    public string? SerializableUserName { get; init; }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    /// <value>
    /// The password.
    /// </value>
    [DataMember(Name = "Password")]
    public string? SerializablePassword { get; init; }

    /// <summary>
    /// Gets or sets the credentials expiry time.
    /// </summary>
    /// <value>
    /// The credentials expiry time.
    /// </value>
    [DataMember(Name = "Expiry", EmitDefaultValue = false)]
    public DateTime? Expiry { get; init; }

    /// <summary>
    /// Implicit conversion to <see cref="NetworkCredential"/>.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    public static implicit operator NetworkCredential(SerializableNetworkCredential s) => new NetworkCredential(s.SerializableUserName, s.SerializablePassword, s.SerializableDomain);
}
