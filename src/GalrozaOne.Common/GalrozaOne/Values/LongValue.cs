using System.Runtime.Serialization;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Values;

/// <summary>
/// Long value
/// </summary>
[DataContract(Name = "LongValue")]
public partial class LongValue : NumericValue<long>
{
    /// <summary>
    /// Defines an implicit conversion of a <see cref="long"/> to a <see cref="LongValue"/>
    /// </summary>
    public static implicit operator LongValue(long v)
    {
        return new(v);
    }
}
