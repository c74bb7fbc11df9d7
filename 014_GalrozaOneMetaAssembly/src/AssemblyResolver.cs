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
    public static void Setup(ResolveFlags flags = ResolveFlags.DefaultVersion | ResolveFlags.StrongNamed)
    {
        // Only the first call counts; later flags are ignored and the handler is attached once.
        if (_resolveFlags != null)
            return;
        _resolveFlags = flags;
        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
    }

    /// <summary>
    /// Returning null leaves the failure to the runtime, as if no handler were attached.
    /// </summary>
    private static Assembly? Resolve(object? sender, System.ResolveEventArgs args)
    {
        Trace("start " + args.Name);
        var requested = new AssemblyName(args.Name);
        var version = requested.Version;
        // With DefaultVersion, a request for exactly this version accepts any loaded version.
        var defaultVersion = new Version("10.0.0.1");
        // Flags are set before the handler is attached, so never null here.
        var localVersionFlags = _resolveFlags!.Value;

        // Name and culture must match; version and public key token must match unless the flags
        // relax them. The first match wins.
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
            // Failed lookups for resource assemblies are left out of the trace.
            if (!(requested.Name.EndsWith(".resources")))
                Trace("unable to resolve " + args.Name);
            return null;
        }
        
        Trace("resolved " + args.Name);
        return result.Assembly;
    }

    /// <summary>
    /// Calls and their argument building are removed outside DEBUG builds.
    /// </summary>
    [Conditional("DEBUG")]
    static void Trace(string message)
    {
        Console.WriteLine("(Resolver) " + message);
    }
}
