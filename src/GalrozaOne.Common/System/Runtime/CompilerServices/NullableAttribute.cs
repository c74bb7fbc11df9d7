namespace System.Runtime.CompilerServices;

#pragma warning disable CS1591

/// <summary>
///  Marks code as being part of nullable context
/// </summary>
[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
    AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
    AllowMultiple = false, Inherited = false)]
internal sealed partial class NullableAttribute : Attribute 
{
    public NullableAttribute(byte flag)
    {
        // A single flag applies to the whole type. It is stored as a one-element array so readers
        // always get the array form.
        NullableFlags = new[] { flag };
    }

    public NullableAttribute(byte[] flags)
    {
        // Holds one flag per component of the type, such as each generic argument.
        NullableFlags = flags;
    }
}
    

/// <summary>
///  Marks code as being part of nullable context
/// </summary>
[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface |
    AttributeTargets.Delegate,
    AllowMultiple = false, Inherited = false)]
internal sealed partial class NullableContextAttribute : Attribute 
{
    public NullableContextAttribute(byte flag)
    {
        // Holds the default nullability for members inside this scope that have no
        // NullableAttribute of their own.
        Flag = flag;
    }
}
