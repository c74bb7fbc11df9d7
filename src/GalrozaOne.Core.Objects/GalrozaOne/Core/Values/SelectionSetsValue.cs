/*
 * Wraps SelectionSets as a dimensional value whose string form is the JSON that
 * JsonHelper.ToJsonString produces.
 */
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Values;

[DataContract(Name = "SelectionSetsValue")]
[DimensionProperties("selection-sets")]
public partial class SelectionSetsValue : AnyValue<SelectionSets>
{
    /// <inheritdoc/>
    public override string StringValue => JsonHelper.ToJsonString(Value);

    /// <summary>
    /// No null check is made here, so a null SelectionSets still yields a new wrapper.
    /// </summary>
    public static implicit operator SelectionSetsValue(SelectionSets selectionSets) => new(selectionSets);
}
