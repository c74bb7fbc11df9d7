/*
 * Records which account assigned a strategy to which other account. For serialization the single
 * StrategyID is split into two members: a StrategyData goes out under StrategyData, any other
 * identifier under StrategyID, so at most one of them is written.
 */
using GalrozaOne.Core.Objects.Security;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Strategy;

[DataContract(Name = "StrategyAssignment")]
public record StrategyAssignment
{
    public StrategyAssignment(AccountName assignee, AccountName assigner, StrategyID strategyID)
    {
        Assignee = assignee;
        Assigner = assigner;
        StrategyID = strategyID;
    }

    [DataMember(Name = "Assignee")]
    public AccountName Assignee { get; init; }

    [DataMember(Name = "Assigner")]
    public AccountName Assigner { get; init; }

    public StrategyID StrategyID { get; init; }

    /// <summary>When used for serialization, this property contains the object to be serialized.</summary>
    /// <value>One of the objects in this structure, based on which member is used and the settings.</value>
    [DataMember(Name = "StrategyID", EmitDefaultValue = false)]
    public StrategyID SerializableStrategyID
    {
        // Returning null for a StrategyData lets EmitDefaultValue=false drop this member, leaving
        // StrategyData to carry the value.
        get => StrategyID is global::GalrozaOne.Core.Objects.Strategy.StrategyData ? null! : StrategyID;
        init
        {
            var i = StrategyID;
            // Skipping the write once a StrategyData is set means a StrategyData is kept whichever
            // of the two members is read first.
            if (i is null || i is not global::GalrozaOne.Core.Objects.Strategy.StrategyData)
                StrategyID = value;
        }
    }

    [DataMember(Name = "StrategyData", EmitDefaultValue = false)]
    public StrategyData StrategyData
    {
        get => StrategyID as global::GalrozaOne.Core.Objects.Strategy.StrategyData;
        init => StrategyID = value;
    }

    public string ID => $"{StrategyID} ({Assigner.QualifiedName} → {Assignee.QualifiedName})";
}
