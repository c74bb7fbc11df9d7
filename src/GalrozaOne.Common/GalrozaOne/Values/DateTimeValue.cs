using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Values;

/// <summary>
/// Datetime
/// </summary>
[DataContract(Name = nameof(DateTimeValue))]
[DimensionProperties("datetime")]
public partial class DateTimeValue : AnyValue<DateTimeOffset>
{
    /// <inheritdoc />
    public override string StringValue => Value.ToString("O");

    /// <summary>
    /// Converts a <see cref="DateTimeOffset"/> to a <see cref="DateTimeValue"/>
    /// </summary>
    /// <param name="d">The <see cref="DateTimeOffset"/>.</param>
    /// <returns>valid literal</returns>
    public static implicit operator DateTimeValue(DateTimeOffset d) => new(d);
}
