/*
 * Wraps any value and shows it as JSON text through JsonHelper, both ways; the default dimension
 * name is derived once per TValue from its type.
 */
namespace GalrozaOne.Values;

using System.Reflection;
using System.Runtime.Serialization;
using Dimensional;
using Serialization;

[DataContract(Name = "SerializedValue")]
public partial class SerializedValue<TValue> : AnyValue<TValue>
{
    /// <summary>
    /// Static, so one cached name per closed generic type; filled on the first GetDefaultDimension
    /// call.
    /// </summary>
    private static string? _defaultDimension;

    /// <inheritdoc />
    public override string StringValue => ToString(Value);

    private static string GetDefaultDimension()
    {
        return _defaultDimension ??= GetDefaultDimensionInternal();
    }

    public static implicit operator SerializedValue<TValue>(TValue s) => new SerializedValue<TValue>(s);

    private static string ToString(TValue value)
    {
        return JsonHelper.ToJsonString(value);
    }

    private static TValue FromString(string value)
    {
        return JsonHelper.FromJsonString<TValue>(value);
    }

    private static string GetDefaultDimensionInternal()
    {
        // Example: a TValue marked [DataContract(Name = "Point")] gives "point"; without the
        // attribute or its Name, Int32 gives "int32".
        return typeof(TValue).GetCustomAttribute<DataContractAttribute>()?.Name?.ToLower() ??
               typeof(TValue).Name.ToLower();
    }
}
