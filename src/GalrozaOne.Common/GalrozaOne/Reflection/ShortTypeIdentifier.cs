using System.Reflection;
using System.Text;
using GalrozaOne.Cache;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Reflection;

/// <summary>
/// Identifies type by shorter means
/// </summary>
/// <remarks>
/// Assumes assembly identifies the type
/// </remarks>
public static class ShortTypeIdentifier
{
    /// <summary>
    /// The known type mapping
    /// </summary>
    private static readonly (string, string)[] _knownTypeMapping = [
        ("System.Collections.Generic.", "\x01"),
        ("System.Collections.", "\x02"),
        ("System.", "\x03"),
        ("mscorlib", "\x04"),
        ("Event", "\x11"),
        ("Information", "\x12"),
        ("Data", "\x13"),
        ("Account", "\x14"),
        ("Name", "\x15"),
        ("Server", "\x16"),
        ("Node", "\x17"),
        ("Encryption", "\x18"),
        ("Key", "\x19"),
        ("Security", "\x1A"),
        ("Cryptography", "\x1B"),
        ("IO", "\x1C"),
        ("Common", "\x1D"),
        ("Core", "\x1E"),
        ("GalrozaOne", "\x1F")
    ];

    /// <summary>
    /// Keyed by byte content rather than array reference, so equal identifiers from different
    /// arrays share one cached type.
    /// </summary>
    private static readonly ICache<byte[], Type?> _typeCache = new MemoryCache<byte[], Type?>(100, true, BytesEqualityComparer.Default);

    /// <summary>
    /// Gets the short UID.
    /// </summary>
    public static byte[] GetShortUID(this Type type)
    {
        if (type is null)
            throw new ArgumentNullException(nameof(type));
        // The name holds the full type name plus the simple assembly name only, so version and
        // culture are not part of the identifier.
        var typeName = getShortTypeName(type);
        var typeBytes = compactTypeName(typeName);
        return Encoding.UTF8.GetBytes(typeBytes);
    }

    /// <summary>
    /// Gets the type from a short ID
    /// </summary>
    /// <param name="id">The identifier.</param>
    public static Type GetTypeFromShortID(this byte[] id)
    {
        return _typeCache.Get(id, LoadTypeFromShortID);
    }

    /// <summary>
    /// Loads the type from a short ID
    /// </summary>
    /// <param name="id">The identifier.</param>
    public static Type LoadTypeFromShortID(this byte[] id)
    {
        var typeIDStr = Encoding.UTF8.GetString(id);
        var typeName = uncompactTypeName(typeIDStr);
        var type = loadType(typeName);
        if (type is null)
        {
            // The identifier is shown in Base64 because the compacted name contains control
            // characters.
            throw new TypeLoadException($"Cannot resolve type from identifier '{id.ToBase64String()}'. " +
                                        $"Decoded type name: '{typeName}'. " +
                                        "Ensure the assembly is loaded in the current AppDomain.");
        }
        return type;
    }

    private static string getShortTypeName(Type type)
    {
        if (type.IsGenericType)
        {
            var genericTypeName = type.GetGenericTypeDefinition().FullName;
            // Each generic argument is wrapped in brackets and carries its own assembly name, e.g.
            // "X`1[[A,asm1],[B,asm2]],asm0".
            string[] typeArguments = type.GetGenericArguments().Select(t => $"[{getShortTypeName(t)}]").ToArray();
            string assemblyName = type.Assembly.GetName().Name!;
            return $"{genericTypeName}[{string.Join(',', typeArguments)}],{assemblyName}";
        }
        return type.FullName + "," + type.Assembly.GetName().Name!;
    }

    private static string compactTypeName(string str)
    {
        string from = default!;
        // Order matters: longer prefixes come first, so "System.Collections.Generic." is replaced
        // before "System." can consume part of it.
        foreach ((var key, var value) in _knownTypeMapping)
        {
            from = key;
            str = str.Replace(from, value);
        }
        return str;
    }

    private static string uncompactTypeName(string str)
    {
        string to = default!;
        string from = default!;
        // Expansion runs in reverse order so that each marker is restored in the opposite sequence
        // to compaction.
        foreach ((var key, var value) in Enumerable.Reverse(_knownTypeMapping))
        {
            to = key;
            from = value;
            str = str.Replace(from, to);
        }
        return str;
    }

    /// <summary>
    /// Loads a type from its name
    /// </summary>
    [CanBeNull]
    private static Type loadType(string typeName)
    {
        (string typeOnlyName, Assembly loadableAssembly) = parseGenericTypeName(typeName);
        // first, try to get it as a generic
        var typeGenericArgsStartIndex = typeOnlyName.IndexOf("[[", StringComparison.Ordinal);
        if (typeGenericArgsStartIndex < 0)
            return loadType(typeOnlyName, loadableAssembly);
        // so, now this is a 'generic' type
        var typeGenericArgsEndIndex = typeOnlyName.LastIndexOf(']');
        // Arguments are sliced from the full name, which begins with the same type part, so the
        // indexes found in the type part stay valid.
        int argIndex = typeGenericArgsStartIndex + 1;
        Type[] typeArguments = loadTypes(typeName[argIndex..typeGenericArgsEndIndex]).ToArray()!;
        // The generic definition is looked up by the name before the first bracket, in the
        // assembly named after the last comma.
        return loadType(typeOnlyName[0..typeGenericArgsStartIndex], loadableAssembly)!.MakeGenericType(typeArguments);
    }

    /// <summary>
    /// Loads all types from their names
    /// </summary>
    private static IEnumerable<Type?> loadTypes(string typeNames)
    {
        var typeNameList = splitTypeNames(typeNames);
        return typeNameList.Select(loadType);
    }

    /// <summary>
    /// Splits the names of types, handling generic ones
    /// </summary>
    private static IEnumerable<string> splitTypeNames(string typeNames)
    {
        int currentStart = 0;
        int level = 0;
        // The loop runs one step past the end so the final argument is emitted on the null
        // sentinel.
        for (int chI = 0; chI <= typeNames.Length; chI++)
        {
            var ch = chI == typeNames.Length ? null : (char?)typeNames[chI];
            switch (ch)
            {
                case '[':
                    level++;
                    break;

                case ']':
                    level--;
                    break;

                case ',' when level == 0:
                case null:
                    // Each piece drops its first and last characters, which are the brackets
                    // wrapping one argument, e.g. "[A,asm]" gives "A,asm".
                    yield return typeNames[(currentStart + 1)..(chI - 1)];
                    currentStart = chI + 1;
                    break;
            }
        }
    }

    /// <summary>
    /// Loads the specified type name.
    /// </summary>
    /// <param name="typeName">Name of the type.</param>
    /// <param name="assembly">The assembly in which type is supposed to be.</param>
    /// <returns>The type</returns>
    private static Type? loadType(string typeName, Assembly assembly)
    {
        return assembly.GetType(typeName);
    }

    /// <summary>
    /// Extracts the type and assembly name from type assembly
    /// </summary>
    private static (string typeName, string assemblyName) getTypeAndAssemblyName(string typeAssemblyName)
    {
        // The last comma separates the assembly, since commas inside generic arguments appear
        // earlier.
        var lastCommaIndex = typeAssemblyName.LastIndexOf(',');
        return (
            typeAssemblyName[0..lastCommaIndex],
            typeAssemblyName[(lastCommaIndex + 1)..]);
    }

    /// <summary>
    /// Parses the type fully qualified name and keeps track of that assembly
    /// </summary>
    private static (string typeName, Assembly assembly) parseGenericTypeName(string typeName)
    {
        (string typeTypeName, var assemblyName) = getTypeAndAssemblyName(typeName);
        var assemblies = AppDomain.CurrentDomain.GetLoadableAssemblies();
        // Assembly names match ignoring case; First throws when no loadable assembly has that
        // name.
        var assembly = assemblies.First(a => a.GetName().Name!.NoCaseEquals(assemblyName));
        return (typeTypeName, assembly);
    }
}
