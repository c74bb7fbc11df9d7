/*
 * Holds an array of string-based values and serializes it as a JSON array of each element's
 * literal; DeserializeValueArray reverses this by parsing each string with TryParse and casting it
 * to TValue. The element type's name is cached in a static field, once for each TValue.
 */
using System.Reflection;
using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Values;

/// <summary>
/// Array of values, serialized as literals
/// </summary>
[DataContract(Name = "LiteralValuesArray")]
public partial class LiteralValuesArray<TValue> : AnyValue<TValue[]> where TValue : AnyValue<string>
{
    private static string implicitValueTypeName;

    public override string StringValue
    {
        get
        {
            return SerializeValueArray(Value);
        }
    }

    private static string GetImplicitValueTypeName()
    {
        // Reads the cache into a local first and, on a miss, computes and stores the name;
        // concurrent first calls may each compute it, but they get the same string.
        var implicitValueTypeName = LiteralValuesArray<TValue>.implicitValueTypeName;
        if (implicitValueTypeName != null)
            return implicitValueTypeName;
        implicitValueTypeName = GetValueTypeName();
        LiteralValuesArray<TValue>.implicitValueTypeName = implicitValueTypeName;
        return implicitValueTypeName;
    }

    /// <summary>
    /// Defines an implicit conversion of a value array to a <see cref="LiteralValuesArray{TValue}"/>
    /// </summary>
    public static implicit operator LiteralValuesArray<TValue>(TValue[] s)
    {
        return new(s);
    }

    private static string SerializeValueArray(TValue[] a)
    {
        return JsonHelper.ToJsonString(a.Select(m => m.ToLiteral()).ToArray());
    }

    private static TValue[] DeserializeValueArray(string a)
    {
        var sa = JsonHelper.FromJsonString<string[]>(a);
        return sa.Select(m => TryParse(m).TryCast<TValue>()).ToArray();
    }

    private static string GetValueTypeName()
    {
        // Prefers the lowercased DataContract name, so HostValue as TValue gives "hostvalue"; a
        // type without the attribute falls back to its lowercased type name.
        return typeof(TValue).GetCustomAttribute<DataContractAttribute>()?.Name.ToLower() ?? typeof(TValue).Name.ToLower();
    }
}
