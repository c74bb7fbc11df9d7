using System;
using System.IO;
using System.Reflection;

/// <summary>
/// Loads resources embedded in assemblies.
/// </summary>
internal static class EmbeddedResourceLoader
{
    /// <summary>
    /// Loads a resource stream, scoped by the type namespace.
    /// </summary>
    internal static Stream? LoadResourceStream(Assembly assembly, Type type, string name) =>
        assembly.GetManifestResourceStream(type, name);

    /// <summary>
    /// Gets the names of all resources in the assembly.
    /// </summary>
    internal static string[] GetResourceNames(Assembly assembly) => assembly.GetManifestResourceNames();
}
