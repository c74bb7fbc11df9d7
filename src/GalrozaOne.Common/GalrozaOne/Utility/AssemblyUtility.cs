using System.Reflection;
using System.Runtime.Serialization;
using GalrozaOne.MetaAssembly.Utility;
using GalrozaOne.Serialization;

namespace GalrozaOne.Utility;

/// <summary>
/// Assembly utilities
/// </summary>
public static class AssemblyUtility
{
#if NET8_0
    /// <summary>
    /// Checks the data contracts.
    /// </summary>
    /// <param name="assembliesTypes">The assembly types.</param>
    public static void CheckDataContracts(params Type[] assembliesTypes)
    {
        CheckDataContracts(assembliesTypes.Select(t => t.Assembly).ToArray());
    }
#endif

    /// <summary>
    /// Checks the data contracts.
    /// </summary>
    /// <param name="assemblies">The assemblies.</param>
    /// <exception cref="System.InvalidOperationException">Type {typeTitle} has not default constructor</exception>
    public static void CheckDataContracts(params Assembly[] assemblies)
    {
        var root = MapAssemblies(assemblies);
        CheckDataContracts(root);
    }

    static void CheckDataContracts(TypeNode root)
    {
        if (root.NodeType.GetCustomAttribute<DataContractAttribute>(true) == null)
        {
            root.Children.Values.ForEach(CheckDataContracts);
            return;
        }
        root.GetSelfAndDescendants()
            .ForEach(n => CheckDataContracts(n.NodeType));
    }

    static void CheckDataContracts(Type type)
    {
        if (type.IsNestedPrivate || type.GetCustomAttribute<NotSerializableAttribute>(true) != null)
            return;

        var typeTitle = GetTypeTitle(type);

        var dataContract = type.GetCustomAttribute<DataContractAttribute>(true);
        if (dataContract == null)
            throw new InvalidOperationException($"Type {typeTitle} has no [DataContract] attribute (its base type has one)");
        // check the default constructor
        if (type.IsClass && type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes) == null)
            throw new InvalidOperationException($"Type {typeTitle} has not default constructor");
        if (!dataContract.IsNameSetExplicitly)
            throw new InvalidOperationException($"Type {typeTitle} has not [DataContract] Name defined");

        foreach (var ancestor in TypeUtility.GetAncestors(type))
        {
            if (ancestor.GetCustomAttributes().All(a => a is not DataContractAttribute && a is not SerializableAttribute))
                throw new InvalidOperationException($"Ancestor {GetTypeTitle(ancestor)} of {typeTitle} is not serializable");
        }

        foreach (var property in type.GetProperties())
        {
            var dataMember = property.GetDataMemberAttribute();
            if (dataMember != null)
            {
                if (property.GetSetMethod(false) == null)
                    throw new InvalidOperationException($"Property {property.Name} of {typeTitle} has no setter");
                if (!dataMember.IsNameSetExplicitly)
                    throw new InvalidOperationException($"Property {property.Name} of {typeTitle} has no [DataMember] Name defined");
            }
        }
    }

    static string GetTypeTitle(Type type)
    {
        return type.FullName ?? type.Namespace + "." + type.Name;
    }

    /// <summary>
    /// Maps the assemblies.
    /// </summary>
    /// <param name="assemblies">The assemblies.</param>
    /// <returns></returns>
    static TypeNode MapAssemblies(Assembly[] assemblies)
    {
        Dictionary<Type, TypeNode> types = new Dictionary<Type, TypeNode>();

        foreach (var assemblyType in assemblies.SelectMany(a => a.SafeGetTypes()))
        {
            var type = assemblyType;
            for (var baseType = type.BaseType; baseType != null; type = baseType, baseType = baseType.BaseType)
            {
                var currentMap = GetOrCreate(types, baseType).Children;
                if (currentMap.ContainsKey(type))
                    break;
                currentMap[type] = GetOrCreate(types, type);
            }
        }

        return types[typeof(object)];
    }

    private static TypeNode GetOrCreate(Dictionary<Type, TypeNode> types, Type type)
    {
        if (types.TryGetValue(type, out var currentNode))
            return currentNode;
        var node = new TypeNode() { NodeType = type };
        types[type] = currentNode = node;
        return node;
    }

    sealed class TypeNode
    {
        public required Type NodeType;
        public readonly Dictionary<Type, TypeNode> Children = new Dictionary<Type, TypeNode>();

        /// <summary>
        /// Enumerates myself and all my subs.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TypeNode> GetSelfAndDescendants()
        {
            return new[] { this }.Concat(Children.Values.SelectMany(m => m.GetSelfAndDescendants()));
        }
    }

    /// <summary>
    /// Gets assembly title from [AssemblyTitle] attribute.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns></returns>
    public static string GetTitle(this Assembly assembly)
    {
        var assemblyTitle = assembly.GetCustomAttribute<AssemblyTitleAttribute>();
        if (assemblyTitle == null)
            return string.Empty;
        return assemblyTitle.Title;
    }

    /// <summary>
    /// Gets the entry assembly title.
    /// </summary>
    /// <returns></returns>
    public static string GetEntryAssemblyTitle()
    {
        var assembly = Assembly.GetEntryAssembly() ??  Assembly.GetExecutingAssembly();
        return GetTitle(assembly);
    }

    public static IEnumerable<Type> GetAllTypes(Assembly assembly)
    {
        return assembly.SafeGetTypes().SelectMany(m => m.GetSelfAndNested());
    }

    /// <summary>
    /// Determines whether the specified assembly is loadable.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns>
    /// <c>true</c> if the specified assembly is loadable; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsLoadable(this Assembly assembly)
    {
        try
        {
            assembly.Modules.First().GetTypes();
            return true;
        }
        catch (ReflectionTypeLoadException) { }
        catch (FileLoadException) { }
        catch (FileNotFoundException) { }
        return false;
    }
}
