using System.Net;
using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Net.Utility;

namespace GalrozaOne.Values;

/// <summary>
/// IP address
/// </summary>
[DataContract(Name = "IPAddressValue")]
[DimensionProperties("ip")]
public partial class IPAddressValue : AnyValue<IPAddress>
{
    public override string StringValue
    {
        // Wraps an IPAddress whose string form is its display string, with an implicit conversion
        // so a plain address can be passed where this value is expected.
        get { return Value.ToDisplayString(); }
    }

    public static implicit operator IPAddressValue(IPAddress address)
    {
        return new(address);
    }
}
