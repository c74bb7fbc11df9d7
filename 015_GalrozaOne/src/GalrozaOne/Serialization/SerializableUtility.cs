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
        _ => throw new ArgumentException($"Member {member.Name} holds no value", nameof(member)),
    };
}
