using System;
using System.Reflection;

namespace GalrozaOne.Serialization;

/// <summary>
/// Serialization helpers.
/// </summary>
public static class SerializableUtility
{
    /// <summary>
    /// Type of the value a field or property holds.
    /// </summary>
    public static Type GetSerializedType(MemberInfo member) => member switch
    {
        FieldInfo fieldInfo => fieldInfo.FieldType,
        PropertyInfo propertyInfo => propertyInfo.PropertyType,
        // a getter gives its value, a setter takes it
        MethodInfo { ReturnType: var returnType } methodInfo when methodInfo.GetParameters().Length == 0 => returnType,
        MethodInfo methodInfo when methodInfo.GetParameters().Length == 1 => methodInfo.GetParameters()[0].ParameterType,
        _ => throw new ArgumentException($"Member {member.Name} holds no value", nameof(member)),
    };
}
