using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace GalrozaOne.Utility;

/// <summary>
/// Reflection helpers.
/// </summary>
public static class ReflectionExtensions
{
    /// <summary>
    /// Opens the resource embedded beside the type (named after its namespace), or null when absent.
    /// </summary>
    public static Stream? OpenSiblingResource(this Type type, string name) => type.Assembly.GetManifestResourceStream(type, name);

    /// <summary>
    /// Creates an instance through its parameterless constructor (public or not), or without constructor when there is none.
    /// </summary>
    public static object CreateInstanceOrUninitializedObject(Type type)
    {
        if (type.IsValueType)
            return Activator.CreateInstance(type)!;
        var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
    }

    /// <summary>
    /// Gets the data member attribute of a member, if any.
    /// </summary>
    public static DataMemberAttribute? GetDataMemberAttribute(this MemberInfo memberInfo)
        => memberInfo.GetCustomAttribute<DataMemberAttribute>();

    /// <summary>
    /// Gets the value of a field or property (target is null for static members).
    /// </summary>
    public static object? GetMemberValue(this MemberInfo memberInfo, object? target) => memberInfo switch
    {
        PropertyInfo propertyInfo => propertyInfo.GetValue(target),
        FieldInfo fieldInfo => fieldInfo.GetValue(target),
        _ => throw new NotSupportedException($"Member {memberInfo.Name} is neither a field nor a property")
    };

    /// <summary>
    /// Sets the value of a field or property.
    /// </summary>
    public static void SetMemberValue(this MemberInfo memberInfo, object? target, object? value)
    {
        switch (memberInfo)
        {
            case PropertyInfo propertyInfo:
                propertyInfo.SetValue(target, value);
                break;
            case FieldInfo fieldInfo:
                fieldInfo.SetValue(target, value);
                break;
            default:
                throw new NotSupportedException($"Member {memberInfo.Name} is neither a field nor a property");
        }
    }

    /// <summary>
    /// Gets the types of an assembly, leaving out those that can not be loaded.
    /// </summary>
    public static IEnumerable<Type> SafeGetTypes(this Assembly assembly) => assembly.GetSafeTypes();

    /// <summary>
    /// Gets the attributes of a type; when inherited ones are asked for, also those of its base types and of the
    /// interfaces it extends (which <see cref="MemberInfo.GetCustomAttributes(bool)"/> leaves out).
    /// </summary>
    public static IEnumerable<TAttribute> GetCustomAttributes<TAttribute>(Type type, bool inherit)
        where TAttribute : Attribute
    {
        var attributes = type.GetCustomAttributes<TAttribute>(inherit);
        return inherit ? attributes.Concat(type.GetInterfaces().SelectMany(i => i.GetCustomAttributes<TAttribute>(false))) : attributes;
    }

    /// <summary>
    /// Gets the title of the entry assembly (its name when it has no title).
    /// </summary>
    public static string? GetEntryAssemblyTitle()
    {
        var assembly = Assembly.GetEntryAssembly();
        return assembly?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assembly?.GetName().Name;
    }
}
