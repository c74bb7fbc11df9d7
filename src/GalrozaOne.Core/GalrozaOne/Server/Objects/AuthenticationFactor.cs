using System.Runtime.Serialization;
using GalrozaOne.Security;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// A second authentication factor of an account, as the server's security API sends and receives it
/// </summary>
[DataContract(Name = "AuthenticationFactor")]
public class AuthenticationFactor
{
    /// <summary>
    /// The kind of factor
    /// </summary>
    [DataMember(Name = "Type")]
    public AuthenticationFactorType Type { get; set; }

    /// <summary>
    /// The secret the codes are derived from (set by the server when the factor is initialized)
    /// </summary>
    [DataMember(Name = "Secret", EmitDefaultValue = false)]
    public string? Secret { get; set; }
}
