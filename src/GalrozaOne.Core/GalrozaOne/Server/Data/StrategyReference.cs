/*
 * Identifies a strategy and, optionally, who owns it, who assigned it and who received it. Every
 * field is nullable, and with EmitDefaultValue false a null field is left out of the serialized
 * form. ID is unique only together with OwnerAccount. The wire names Owner, Assigner and Assignee
 * differ from the property names.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data;

/// <summary>
/// A strategy definition: find it + Assignment (with whom a strategy is assigned)
/// </summary>
/// <seealso cref="GalrozaOne.Core.Objects.Strategy.StrategyAssignment" />
/// <seealso cref="Strategy" />
[DataContract]
public class StrategyReference
{
    [Description("Strategy unique ID (unique with OwnerAccount)")]
    [DataMember(Name = "ID", EmitDefaultValue = false)]
    public string? ID { get; set; }

    [Description("Account that owns the strategy")]
    [DataMember(Name = "Owner", EmitDefaultValue = false)]
    public string? OwnerAccount { get; set; }

    [Description("Account that assigned to strategy")]
    [DataMember(Name = "Assigner", EmitDefaultValue = false)]
    public string? AssignerAccount { get; set; }

    [Description("The account to which the strategy is assigned")]
    [DataMember(Name = "Assignee", EmitDefaultValue = false)]
    public string? AssigneeAccount { get; set; }
}
