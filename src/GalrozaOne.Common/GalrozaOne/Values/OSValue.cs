using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;

namespace GalrozaOne.Values;

/// <summary>
/// Information about the operating system
/// </summary>
[DataContract(Name = "OSValue")]
[DimensionProperties("os")]
public partial class OSValue : AnyValue<SystemInformation>
{
    public override string StringValue
    {
        // The operating system details are rendered through their own literal form.
        get { return Value.GetLiteral(); }
    }

    /// <summary>
    /// Defines an implicit conversion of a <see cref="SystemInformation"/> to a <see cref="OSValue"/>
    /// </summary>
    public static implicit operator OSValue(SystemInformation s)
    {
        return new(s);
    }
}
