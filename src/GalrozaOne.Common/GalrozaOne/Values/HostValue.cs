using System.Runtime.Serialization;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Values;

/// <summary>
/// Host name or address
/// </summary>
[DataContract(Name = "HostValue")]
[DimensionProperties("host")]
public partial class HostValue : AnyValue<string>
{
    /// <summary>
    /// Defines an implicit conversion of a <see cref="string"/> to a <see cref="HostValue"/>
    /// </summary>
    public static implicit operator HostValue(string h)
    {
        return new(h);
    }
}
