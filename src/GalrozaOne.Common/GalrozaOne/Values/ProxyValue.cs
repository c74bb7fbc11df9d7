using System.Runtime.Serialization;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Values;

/// <summary>
/// Proxy name or address
/// </summary>
[DataContract(Name = "ProxyValue")]
[DimensionProperties("proxy")]
public partial class ProxyValue : AnyValue<string>
{
    /// <summary>
    /// Defines an implicit conversion of a <see cref="string"/> to a <see cref="ProxyValue"/>
    /// </summary>
    public static implicit operator ProxyValue(string p)
    {
        return new(p);
    }
}
