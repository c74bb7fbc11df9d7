/*
 * Wraps a TargetUnitSummary as a dimensional value whose string form is its JSON from
 * JsonHelper.ToJsonString.
 */
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Values;

[DataContract(Name = "TargetUnitValue")]
[DimensionProperties("target-unit")]
public partial class TargetUnitValue : AnyValue<TargetUnitSummary>
{
    /// <inheritdoc/>
    public override string StringValue => JsonHelper.ToJsonString(Value);

    /// <summary>
    /// Every conversion creates a new wrapper, and a null summary is wrapped too rather than mapped
    /// to null.
    /// </summary>
    public static implicit operator TargetUnitValue(TargetUnitSummary targetUnit) => new(targetUnit);
}
