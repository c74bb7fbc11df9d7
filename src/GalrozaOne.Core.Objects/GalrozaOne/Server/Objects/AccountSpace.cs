using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Values;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// Serialized by DataContract; the DataMember names below are the wire names and must stay as they
/// are.
/// </summary>
[DataContract(Name = "AccountSpace")]
public record AccountSpace
{
    /// <summary>
    /// Account
    /// </summary>
    [DataMember(Name = "Account")]
    public AccountName Account { get; init; }
    /// <summary>
    /// Allowed space
    /// </summary>
    [DataMember(Name = "Allowed")]
    public SizeValue Allowed { get; init; }
    /// <summary>
    /// Origin for this allowed size
    /// </summary>
    [DataMember(Name = "AllowedOrigin")]
    public AllowedSpaceOrigin AllowedOrigin { get; init; }
}
