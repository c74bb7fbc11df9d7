using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using GalrozaOne.Utility;
using GalrozaOne.MrAdvice.Utility;
using System.Reflection;

/// <summary>
/// Resolves serialized types into serializable ones. This class cannot be inherited.
/// </summary>
sealed class SerializationTypeResolver : DataContractResolver, ISerializationSurrogateProvider
{
    /// <summary>
    /// Instance
    /// </summary>
    public static readonly SerializationTypeResolver Instance = new SerializationTypeResolver();

    /// <summary>
    /// Serialized -> to be serialized
    /// </summary>
    readonly IDictionary<Type, Type> resolvedTypes = new Dictionary<Type, Type>();
    /// <summary>
    /// Resolves the serialized type into a serializable one.
    /// </summary>
    /// <param name="serializedType">Type of the serialized.</param>
    /// <returns>Serializable type</returns>
    Type ResolveSerializedType(Type serializedType)
    {
        // The cache is shared by the static Instance, so lookup and insert happen under one lock
        // to avoid concurrent dictionary writes.
        lock (resolvedTypes)
        {
            Type resolvedType;
            if (resolvedTypes.TryGetValue(serializedType, out resolvedType)) return resolvedType;
            // Each type is computed once and then served from the cache, including types that
            // resolve to themselves.
            resolvedTypes[serializedType] = resolvedType = ComputeSerializableType(serializedType);
            return resolvedType;
        }
    }
    /// <summary>
    /// Resolves the serialized type into a serializable one.
    /// </summary>
    /// <param name="serializedType">Type of the serialized.</param>
    /// <returns>Serializable type</returns>
    static Type ComputeSerializableType(Type serializedType)
    {
        // Types not implementing ISerializable are serialized as they are.
        if (!typeof(ISerializable).IsAssignableFrom(serializedType)) return serializedType;
        // Walks from the type upward and stops at the first type that has the non-public
        // (SerializationInfo, StreamingContext) constructor.
        foreach (var type in serializedType.GetSelfAndAncestors())
        {
            // A type without [Serializable] ends the walk, so no ancestor above an unmarked type
            // is ever picked.
            if (type.GetCustomAttribute<SerializableAttribute>() == null) return serializedType;
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, Array.Empty<ParameterModifier>()) != null) return type;
        }
        return serializedType;
    }

    public object GetObjectToSerialize(object obj, Type targetType)
    {
        return obj;
    }
    /// <summary>
    /// Gets the type of the surrogate.
    /// </summary>
    /// <param name="type">The type to be surrogated.</param>
    /// <returns>The surrogate type.</returns>
    public Type GetSurrogateType(Type type)
    {
        // The surrogate type is the nearest serializable ancestor found above, or the type itself.
        return ResolveSerializedType(type);
    }
    public object GetDeserializedObject(object obj, Type targetType)
    {
        return obj;
    }
    /// <summary>
    /// Tries the resolve type.
    /// </summary>
    /// <param name="type">The type to look for.</param>
    /// <param name="declaredType">Type of the declared.</param>
    /// <param name="knownTypeResolver">The known type resolver.</param>
    /// <param name="typeName">Name of the type.</param>
    /// <param name="typeNamespace">The type namespace.</param>
    /// <returns>True if the type could be resolved, false otherwise.</returns>
    public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
    {
        // The built-in resolver is tried first; the custom name is used only for types it cannot
        // place.
        if (knownTypeResolver.TryResolveType(type, declaredType, knownTypeResolver, out typeName, out typeNamespace)) return true;
        return TryResolveSerializableType(type, out typeName, out typeNamespace);
    }

    /// <summary>
    /// Tries to resolve the specified <paramref name="type" /> to a serializable one.
    /// </summary>
    /// <param name="type">The serialized type.</param>
    /// <param name="typeName">Name of the type.</param>
    /// <param name="typeNamespace">The type namespace.</param>
    /// <returns>true if succeeded.</returns>
    bool TryResolveSerializableType(Type type, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
    {
        var serializedType = ResolveSerializedType(type);
        // Example: "A.B.Outer+Inner" gives namespace "A.B" and name "Outer.Inner"; the '+' becomes
        // '.' for XML.
        var lastDot = serializedType.FullName.LastIndexOf('.');
        string serializedNamespace, serializedName;
        if (lastDot >= 0)
        {
            serializedNamespace = serializedType.FullName.Substring(0, lastDot);
            serializedName = serializedType.FullName.Substring(lastDot + 1).Replace('+', '.');
        }
        else
        {
            // A type without a namespace gets an empty namespace, leaving the base URI alone.
            serializedNamespace = "";
            serializedName = serializedType.FullName;
        }
        typeName = new XmlDictionaryString(XmlDictionary.Empty, serializedName, 0);
        typeNamespace = new XmlDictionaryString(XmlDictionary.Empty, "http://schemas.datacontract.org/2004/07/" + serializedNamespace, 0);
        return true;
    }

    /// <summary>
    /// Resolves the type name.
    /// </summary>
    /// <param name="typeName">Name of the type.</param>
    /// <param name="typeNamespace">The type namespace.</param>
    /// <param name="declaredType">Type of the declared.</param>
    /// <param name="knownTypeResolver">The known type resolver.</param>
    /// <returns>Resolved type, or null if it couldn't be resolved</returns>
    public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
    {
        var type = knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, knownTypeResolver);
        if (type != null) return type;
        if (typeNamespace.StartsWith("http://schemas.datacontract.org/2004/07/"))
        {
            // 40 is the length of the data-contract URI prefix checked above, so this keeps only
            // the CLR namespace.
            var customNamespace = typeNamespace.Substring(40);
            // Reverses the '+' to '.' mapping from TryResolveSerializableType so nested types can
            // be found again.
            typeName = typeName.Replace('.', '+');
            var fullName = customNamespace.IsNullOrEmpty() ? typeName : customNamespace + "." + typeName;
            type = Type.GetType(fullName, false);
            if (type != null) return type;
            // Type.GetType without an assembly-qualified name only searches the calling assembly
            // and core library, so every loadable assembly is tried next.
            foreach (var assembly in AppDomainUtility.GetLoadableAssemblies(AppDomain.CurrentDomain))
            {
                type = assembly.GetType(fullName, false);
                if (type != null) return type;
            }
        }
        // Unresolved names fall back to the declared type rather than null.
        return declaredType;
    }
}
