using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Values;

/// <summary>
/// Known entry type
/// </summary>
[DataContract(Name = nameof(DurationValue))]
[DimensionProperties("s")]
public partial class DurationValue : AnyValue<TimeSpan>, INumericValue
{
    /// <inheritdoc />
    public decimal DecimalValue => (decimal)Value.TotalSeconds;

    /// <summary>
    /// Converts a <see cref="TimeSpan"/> to a <see cref="DurationValue"/>
    /// </summary>
    /// <param name="t">The <see cref="TimeSpan"/>.</param>
    /// <returns>value in seconds</returns>
    public static implicit operator DurationValue(TimeSpan t) => new(t);

    /// <summary>
    /// Implements the operator / for two <see cref="DurationValue"/> by a value.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="divider">The divider.</param>
    /// <returns>Divides duration by a value</returns>
    public static DurationValue operator /(DurationValue a, decimal divider) => new(a.DecimalValue / divider);
}
