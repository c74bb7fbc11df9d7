/*
 * Extends the untyped literal value with a typed final value stored alongside the raw string,
 * writing it under the base class's value key.
 */
namespace GalrozaOne.Dimensional;

using GalrozaOne.Serialization;
using System.Runtime.Serialization;

public abstract class LiteralValue<TValue>(Dimension dimension, string value, TValue finalValue) : LiteralValue(dimension, value)
{
    private readonly TValue finalValue = finalValue;

    public TValue Value => finalValue;

    /// <summary>
    /// Pairs with WriteValue through the same ValueKey; being static, a derived type can call it
    /// without an instance.
    /// </summary>
    protected static TValue ReadValue(SerializationInfo info) => info.GetValue<TValue>(ValueKey);

    protected override void WriteValue(SerializationInfo info) => info.AddValue2(ValueKey, Value);
}
