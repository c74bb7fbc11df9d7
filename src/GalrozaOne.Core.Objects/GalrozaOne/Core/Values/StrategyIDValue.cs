/*
 * Wraps a StrategyID as a dimensional value whose string form is its ToLiteralParameter text.
 */
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Strategy;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Values;

[DataContract(Name = "StrategyIDValue")]
[DimensionProperties("strategy")]
public partial class StrategyIDValue : AnyValue<StrategyID>
{
    /// <inheritdoc/>
    public override string StringValue => Value.ToLiteralParameter();

    /// <summary>
    /// A null StrategyID converts to null rather than to a wrapper, as AccountNameValue's
    /// conversion does.
    /// </summary>
    public static implicit operator StrategyIDValue(StrategyID strategyID) => strategyID == null ? null : new StrategyIDValue(strategyID);
}
