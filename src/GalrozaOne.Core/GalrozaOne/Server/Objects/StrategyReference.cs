/*
 * Immutable data-contract record that identifies a strategy by its ID together with the accounts
 * that own it, assigned it and received it; every value is a plain string.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Server.Objects;

[DataContract(Name = "StrategyReference")]
public record StrategyReference
{
    /// <summary>
    /// EmitDefaultValue = false on each member drops null values from the serialized form, so a
    /// reference with only some accounts set serializes only those.
    /// </summary>
    [DataMember(Name = "ID", EmitDefaultValue = false), Description("Strategy unique ID (unique with OwnerAccount)")]
    public string? ID { get; init; }

    [DataMember(Name = "Owner", EmitDefaultValue = false), Description("Account that owns the strategy")]
    public string OwnerAccount { get; init; }

    [DataMember(Name = "Assigner", EmitDefaultValue = false), Description("Account that assigned to strategy")]
    public string AssignerAccount { get; init; }

    [DataMember(Name = "Assignee", EmitDefaultValue = false), Description("The account to which the strategy is assigned")]
    public string AssigneeAccount { get; init; }
}
