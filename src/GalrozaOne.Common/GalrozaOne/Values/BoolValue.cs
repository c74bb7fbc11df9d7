using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Values;

/// <summary>
/// Raw dimensional value
/// </summary>
[DataContract(Name = nameof(BoolValue))]
public partial class BoolValue : AnyValue<bool>, INumericValue
{
    /// <inheritdoc />
    public decimal DecimalValue => Value ? 1 : 0;

    /// <summary>
    /// Converts a <see cref="bool"/> to a <see cref="BoolValue"/>
    /// </summary>
    /// <param name="v">The <see cref="bool"/>.</param>
    /// <returns>"true" or "false"</returns>
    public static implicit operator BoolValue(bool v) => new(v);
}
