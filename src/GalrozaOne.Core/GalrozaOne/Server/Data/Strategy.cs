/*
 * Data contract for one strategy: a StrategyReference that identifies it, a name and the
 * strategy's raw text as an array of strings, each serialized under its property name.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data;

/// <summary>
/// Definition of a common/personal strategy
/// </summary>
[Description("Defines a strategy")]
[DataContract]
public class Strategy
{
    [Description("Strategy reference (unique ID)")]
    [DataMember]
    public StrategyReference Reference { get; set; }

    [Description("Strategy name")]
    [DataMember]
    public string Name { get; set; }

    [Description("Strategy data (raw text)")]
    [DataMember]
    public string[] Data { get; set; }
}
