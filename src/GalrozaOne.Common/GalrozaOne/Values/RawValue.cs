using System.Runtime.Serialization;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Values;

/// <summary>
/// A raw value, which is replicated exactly
/// </summary>
[DataContract(Name = "RawValue")]
public partial class RawValue : AnyValue<string>
{
    /// <summary>
    /// Defines an implicit conversion of a <see cref="string"/> to a <see cref="RawValue"/>
    /// </summary>
    public static implicit operator RawValue(string l)
    {
        return new(l);
    }
}
