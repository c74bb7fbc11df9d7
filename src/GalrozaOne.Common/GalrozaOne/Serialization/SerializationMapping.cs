using System;
using System.Reflection;

namespace GalrozaOne.Serialization;

/// <summary>
/// Maps one member (property or field) of a class to its serialized name.
/// </summary>
public class SerializationMapping
{
    public MemberInfo MemberInfo { get; }

    /// <summary>
    /// Gets the serialized name (the member name when none is given).
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets a value indicating whether the member is written when it holds its default value.
    /// </summary>
    public bool EmitDefaultValue { get; }

    public int Order { get; }

    /// <summary>
    /// Gets the name of the member in its class.
    /// </summary>
    public string MemberName => MemberInfo.Name;

    /// <summary>
    /// Gets the type of the member.
    /// </summary>
    public Type Type => MemberInfo switch
    {
        PropertyInfo propertyInfo => propertyInfo.PropertyType,
        FieldInfo fieldInfo => fieldInfo.FieldType,
        _ => throw new NotSupportedException($"Member {MemberInfo} is neither a property nor a field")
    };

    public SerializationMapping(MemberInfo memberInfo, string? name = null, bool emitDefaultValue = true, int order = -1)
    {
        MemberInfo = memberInfo;
        Name = name ?? memberInfo.Name;
        EmitDefaultValue = emitDefaultValue;
        Order = order;
    }

    public object? GetValue(object instance) => MemberInfo switch
    {
        PropertyInfo propertyInfo => propertyInfo.GetValue(instance),
        FieldInfo fieldInfo => fieldInfo.GetValue(instance),
        _ => null
    };

    /// <summary>
    /// Sets the member value; a property without setter is written through its backing field.
    /// </summary>
    public void SetValue(object instance, object? value)
    {
        switch (MemberInfo)
        {
            case PropertyInfo { CanWrite: true } propertyInfo:
                propertyInfo.SetValue(instance, value);
                break;
            case PropertyInfo propertyInfo:
                var backingField = propertyInfo.DeclaringType?.GetField($"<{propertyInfo.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
                backingField?.SetValue(instance, value);
                break;
            case FieldInfo fieldInfo:
                fieldInfo.SetValue(instance, value);
                break;
        }
    }

    public override string ToString() => $"{MemberName} as {Name}";
}
