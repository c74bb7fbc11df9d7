using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Values;

/// <summary>
/// Known entry type
/// </summary>
[DataContract(Name = nameof(EntriesValue))]
[DimensionProperties("entries")]
public partial class EntriesValue : NumericValue<long>
{
    /// <inheritdoc />
    public override decimal DecimalValue => Value;

    /// <summary>
    /// Converts a <see cref="long"/> to a <see cref="EntriesValue"/>
    /// </summary>
    /// <param name="v">A <see cref="long"/> value.</param>
    /// <returns>number as literal value</returns>
    public static implicit operator EntriesValue(long v) => new(v);

    /// <summary>
    /// Converts a <see cref="long"/> to a <see cref="EntriesValue"/>
    /// </summary>
    /// <param name="v">A <see cref="long"/> value.</param>
    /// <returns>number as literal value</returns>
    public static implicit operator EntriesValue(long? v) => v == null ? null : new EntriesValue(v.Value);

}
