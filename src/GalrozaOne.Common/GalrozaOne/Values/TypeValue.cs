/*
 * Holds a Type under dimension "type", keeping its text form apart from the Type itself.
 */
namespace GalrozaOne.Values;

using System.Runtime.Serialization;
using Dimensional;

[DataContract(Name = "TypeValue")]
[DimensionProperties("type", DimensionProperties.None)]
public class TypeValue : AnyValue<Type>
{
    private readonly string _rawValue;

    /// <summary>
    /// Value stays null here; only the raw string backs StringValue.
    /// </summary>
    public TypeValue(string rawValue) : base("type", null)
    {
        _rawValue = rawValue;
    }

    public TypeValue(Type type) : base("type", type)
    {
        // Only the short Name is kept, so StringValue drops namespace and assembly.
        _rawValue = type.Name;
    }

    public override string StringValue => _rawValue;
}
