/*
 * Resolves assemblies the runtime fails to find, once Setup has hooked the current AppDomain's
 * AssemblyResolve event. Resolve first searches the assemblies already loaded, matching name,
 * culture, version and public key token, with the last two tests relaxed by the stored flags. If
 * nothing matches, it falls back to LoadFromInitialAssembly, which tries a file beside the entry
 * assembly and then an embedded resource.
 */
using System.Diagnostics;
using System.Reflection;

namespace GalrozaOne.MetaAssembly;

/// <summary>Extremely simple resolver... will do the job anywhere</summary>
public static class AssemblyResolver
{
    private static ResolveFlags? _resolveFlags;

    /// <summary>
    /// Setups the resolver.
    /// </summary>
    /// <param name="flags">The assembly version resolution flags.</param>
    /// <returns>true when this call set the resolver up (the first call).</returns>
    public static bool Setup(ResolveFlags flags = ResolveFlags.DefaultVersion | ResolveFlags.StrongNamed)
    {
        // Later calls change nothing, so the handler is registered once and the flags of the first
        // call stay in force.
        if (_resolveFlags != null)
            return false;
        // The field is set before subscribing because Resolve dereferences it without a check.
        _resolveFlags = flags;
        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        return true;
    }

    private static Assembly? Resolve(object? sender, System.ResolveEventArgs args)
    {
        Trace("start " + args.Name);
        var requested = new AssemblyName(args.Name);
        var version = requested.Version;
        var defaultVersion = new Version("10.0.0.1");
        var localVersionFlags = _resolveFlags!.Value;

        var result = AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => new {Assembly = a, AssemblyName = new AssemblyName(a.FullName)}).OrderBy(a => a.AssemblyName.Name)
            .Where(a => (a.AssemblyName.Name == requested.Name))
            .Where(a => object.Equals(a.AssemblyName.CultureInfo, requested.CultureInfo))
            .Where(a => ((a.AssemblyName.Version == version)
                         || (((localVersionFlags & ResolveFlags.DefaultVersion) == ResolveFlags.DefaultVersion)
                             && (version == defaultVersion))))
            .Where(a => ((a.AssemblyName.GetPublicKeyToken().SequenceEqual(requested.GetPublicKeyToken()))
                         || (((localVersionFlags & ResolveFlags.StrongNamed) == ResolveFlags.StrongNamed)
                             && (requested.GetPublicKeyToken().Length == 0))))
            .FirstOrDefault();
        if (result == null)
        {
            if (LoadFromInitialAssembly(requested, localVersionFlags) is { } loaded)
            {
                Trace("loaded " + args.Name);
                return loaded;
            }
            // Misses for .resources names return null without a trace line.
            if (!(requested.Name.EndsWith(".resources")))
                Trace("unable to resolve " + args.Name);
            return null;
        }
        
        Trace("resolved " + args.Name);
        return result.Assembly;
    }

    /// <summary>
    /// Loads the requested assembly from beside the initial (entry) assembly, or from its embedded resources, as the
    /// flags allow; null when not found.
    /// </summary>
    private static Assembly? LoadFromInitialAssembly(AssemblyName requested, ResolveFlags flags)
    {
        var initialAssembly = Assembly.GetEntryAssembly();
        if (initialAssembly == null || requested.Name == null)
            return null;
        var fileName = requested.Name + ".dll";
        // A file beside the entry assembly is preferred over an embedded copy; a null or empty
        // directory skips this step.
        if ((flags & ResolveFlags.InitialAssembly) != 0 && Path.GetDirectoryName(initialAssembly.Location) is { Length: > 0 } directory
            && File.Exists(Path.Combine(directory, fileName)))
            return Assembly.LoadFrom(Path.Combine(directory, fileName));
        if ((flags & ResolveFlags.Embedded) != 0
            && initialAssembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase)) is { } resourceName)
        {
            using var resourceStream = initialAssembly.GetManifestResourceStream(resourceName)!;
            using var memoryStream = new MemoryStream();
            resourceStream.CopyTo(memoryStream);
            return Assembly.Load(memoryStream.ToArray());
        }
        return null;
    }

    /// <summary>
    /// Because of the DEBUG condition, other builds leave out these calls entirely, along with
    /// their string concatenations.
    /// </summary>
    [Conditional("DEBUG")]
    static void Trace(string message)
    {
        Console.WriteLine("(Resolver) " + message);
    }
}
