/*
 * Server-side SCRAM state for one HTTP client, serializable by data contract.
 * EmitDefaultValue=false leaves out null members and a false SendAuthenticationInfo.
 */
using System.Runtime.Serialization;
using GalrozaOne.Scram.Authentication;

namespace GalrozaOne.Scram.Http;

[DataContract(Name = "HttpScramServerSession")]
public record HttpScramServerSession()
{
    [DataMember(Name = "Realm", EmitDefaultValue = false)]
    public string? Realm { get; init; }

    [DataMember(Name = "User", EmitDefaultValue = false)]
    public string? User { get; init; }

    /// <summary>
    /// Starts as a fresh ScramServerSession rather than null.
    /// </summary>
    [DataMember(Name = "Session", EmitDefaultValue = false)]
    public ScramServerSession? Session { get; init; } = new();

    [DataMember(Name = "SendAuthenticationInfo", EmitDefaultValue = false)]
    public bool SendAuthenticationInfo { get; init; }
}
