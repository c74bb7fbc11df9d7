/*
 * Describes the managed shape of an objc_msgSend call: the extra argument types after receiver and
 * selector, the return type, and whether the result comes back through a struct-return buffer. Msg
 * uses it as the key for its cache of generated senders.
 */
using System.Linq;

namespace GalrozaOne.MacOs.ObjC;

/// <summary>
/// Signature of objc_msgSend
/// </summary>
public class MsgSignature
{
    public Type[] ExtraParametersTypes { get; }

    public Type ReturnType { get; }

    public bool IsVoid => ReturnType == typeof(void);

    public bool ReturnsStruct { get; }

    public MsgSignature(IEnumerable<Type> parametersTypes, Type returnType, bool returnsStruct = false)
    {
        ExtraParametersTypes = parametersTypes.ToArray();
        ReturnType = returnType;
        ReturnsStruct = returnsStruct;
    }

    public MsgSignature ReplaceParameter(int extraParameterIndex, Type newType) =>
        new(ExtraParametersTypes.Take(extraParameterIndex).Concat(new[] { newType }).Concat(ExtraParametersTypes.Skip(extraParameterIndex + 1)), ReturnType);
    public MsgSignature ReplaceReturnType(Type newReturnType) => new(ExtraParametersTypes, newReturnType);
    public MsgSignature AsReturnsStruct() => new(ExtraParametersTypes, ReturnType, true);

    #region Equality
    public bool Equals(MsgSignature? other)
    {
        if (other == null)
            return false;
        // Argument types must match one for one and in order.
        return ReturnType == other.ReturnType && ExtraParametersTypes.SequenceEqual(other.ExtraParametersTypes);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as MsgSignature);
    }

    public override int GetHashCode()
    {
        // The operator + binds tighter than ^, so each step computes (hash + 1) ^ typeHash,
        // starting from the return type's hash. Argument order therefore changes the result, as it
        // does for SequenceEqual in Equals.
        return ExtraParametersTypes.Aggregate(ReturnType.GetHashCode(), (i, type) => i + 1 ^ type.GetHashCode());
    }

    public override string ToString()
    {
        return string.Join(", ", ExtraParametersTypes.Select(t => t.Name)) + " --> " + ReturnType.Name;
    }
    #endregion
}
