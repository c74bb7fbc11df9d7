/*
 * Builds a sorted catalogue of configuration keys from XML resources embedded in the loaded
 * assemblies. Resource names are collected first, then each matching resource is parsed lazily
 * into a document. Each namespaced Property element becomes a key with per-locale descriptions and
 * a format hint. The hint is taken from an explicit Format attribute, or else derived from the
 * property's resolved type.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Configuration keys helper
/// </summary>
public static class ConfigurationKeysProvider
{
    /// <summary>
    /// Gets the configuration keys.
    /// </summary>
    /// <returns></returns>
    public static ImmutableArray<ConfigurationKey> GetConfigurationKeys()
    {
        // Keys with no descriptions are dropped, and the result is ordered by key name.
        return ReadConfigurationStreams().Read().SelectMany(ReadConfigurationKeys).Read()
            .Where(o => !o.Description.IsNullOrEmpty()).OrderBy(o => o.Key).ToImmutableArray();
    }

    private static IEnumerable<ConfigurationKey>? ReadConfigurationKeys(XDocument f)
    {
        // A document without a root yields null instead of a sequence; elements that are not
        // Property map to null.
        return f.Root?.Elements().Select(ReadSingleConfigurationKey).WhereNonNull();
    }

    private static ConfigurationKey? ReadSingleConfigurationKey(XElement xElement)
    {
        if (xElement.Name != NsXsd.GetName("Property"))
            return null;
        var key = xElement.Attribute("Name")?.Value;
        // Every Property element must carry a Type attribute.
        var typeName = xElement.Attribute("Type")!.Value;
        // The first lookup that succeeds wins: C# keywords, then the two GalrozaOne assemblies,
        // then three runtime assemblies, then any loadable assembly. An unresolved name leaves
        // type null, which gives an empty format.
        var type = FromLiteral(typeName);
        type ??= typeof(CoreApiAssembly).Assembly.GetType(typeName);
        type ??= typeof(CoreAssembly).Assembly.GetType(typeName);
        type ??= typeof(object).Assembly.GetType(typeName); // System.Private.CoreLib
        type ??= typeof(Uri).Assembly.GetType(typeName); // System.Private.Uri.dll
        type ??= typeof(System.Drawing.Color).Assembly.GetType(typeName); // System.Drawing.Primitives.dll
        type ??= AppDomain.CurrentDomain.GetLoadableAssemblies()
            .Select(o => o.GetType(typeName)).FirstOrDefault(o => o != null);
        // An explicit Format attribute overrides the placeholder derived from the type.
        var format = xElement.Attribute("Format")?.Value ?? FormatDefaultPlaceHolder(type);
        // A duplicate locale on one property makes ToImmutableDictionary throw.
        return new(key, ReadDescriptions(xElement).ToImmutableDictionary(o => o.locale!,
                o => o.description!), format);
    }

    private static IEnumerable<(string? locale, string? description)> ReadDescriptions(XElement xElement)
    {
        // Children that are not Description elements, and Description elements without a Locale,
        // are discarded here. This keeps dictionary keys non-null.
        return xElement.Elements().Select(ReadDescription).Where(o => o.locale != null);
    }

    private static readonly XNamespace NsXsd = XNamespace.Get("http://xsd.galroza.one");

    private static (string? locale, string? description) ReadDescription(XElement xElement)
    {
        if (xElement.Name != NsXsd.GetName("Description"))
            return (null, null);
        // The description is the element's full text content.
        return (xElement.Attribute("Locale")?.Value, xElement.Value);
    }

    /// <summary>
    /// Gets the type that a C# literal type name names ("int", "string?", "long[]"…), or null for any other name.
    /// </summary>
    private static Type? FromLiteral(string typeName)
    {
        // Suffixes are peeled from the right. For example, "int?[]" strips to "int?", then to
        // "int", giving Nullable<int>[]. "int[]?" gives int[], because an array is not a value
        // type.
        if (typeName.EndsWith("[]", StringComparison.Ordinal))
            return FromLiteral(typeName[..^2])?.MakeArrayType();
        if (typeName.EndsWith("?", StringComparison.Ordinal))
        {
            var type = FromLiteral(typeName[..^1]);
            // A "?" on a reference type such as "string?" returns the type unchanged.
            return type is { IsValueType: true } ? typeof(Nullable<>).MakeGenericType(type) : type;
        }
        return typeName switch
        {
            "bool" => typeof(bool), "byte" => typeof(byte), "sbyte" => typeof(sbyte), "char" => typeof(char),
            "short" => typeof(short), "ushort" => typeof(ushort), "int" => typeof(int), "uint" => typeof(uint),
            "long" => typeof(long), "ulong" => typeof(ulong), "float" => typeof(float), "double" => typeof(double),
            "decimal" => typeof(decimal), "string" => typeof(string), "object" => typeof(object),
            _ => null,
        };
    }

    private static IEnumerable<XDocument> ReadConfigurationStreams()
    {
        // Each document is loaded completely before it is yielded, so disposing the stream
        // afterwards is harmless.
        foreach (var (assembly, resourceName) in GetConfigurationResources())
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                // A listed resource that yields no stream is skipped.
                if (stream == null)
                    continue;
                var xDocument = XDocument.Load(stream);
                yield return xDocument;
            }
    }

    private static IEnumerable<(Assembly assembly, string resourceName)> GetConfigurationResources()
    {
        return AppDomain.CurrentDomain.GetLoadableAssemblies()
            .SelectMany(assembly => GetSingleConfigurationPath(assembly).Select(resourceName => (assembly, resourceName)));
    }

    private static IEnumerable<string> GetSingleConfigurationPath(Assembly assembly)
    {
        try
        {
            // The resource names are read eagerly here, so the catch below sees a failure. Dynamic
            // assemblies throw NotSupportedException and contribute no resources.
            var paths = from r in assembly.GetManifestResourceNames()
                where r.EndsWith("Configuration.xml")
                      || r.EndsWith("ConfigurationPart.xml")
                select r;
            return paths;
        }
        catch (NotSupportedException)
        {
            return Array.Empty<string>();
        }
    }

    private static string FormatDefaultPlaceHolder(Type? type)
    {
        if (type == null)
            return "";
        // A DescriptionAttribute on the type takes precedence over the built-in placeholders.
        // Nullable forms share the placeholder of their underlying type, so int? gives
        // "<integerValue>".
        var description = type.GetCustomAttribute<DescriptionAttribute>();
        if (description != null)
            return description.Description;
        if (type == typeof(bool) || type == typeof(bool?))
            return "true|false";
        if (type == typeof(int) || type == typeof(int?))
            return "<integerValue>";
        if (type == typeof(long) || type == typeof(long?))
            return "<largeIntegerValue>";
        if (type == typeof(string))
            return "<stringValue>";
        return "";
    }
}
