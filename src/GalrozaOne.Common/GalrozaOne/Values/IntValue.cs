using System.Runtime.Serialization;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Values;

/// <summary>
/// Int value
/// </summary>
[DataContract(Name = "IntValue")]
public partial class IntValue : NumericValue<int>
{
    /// <summary>
    /// Defines an implicit conversion of a <see cref="int"/> to a <see cref="IntValue"/>
    /// </summary>
    public static implicit operator IntValue(int v)
    {
        return new(v);
    }
}
