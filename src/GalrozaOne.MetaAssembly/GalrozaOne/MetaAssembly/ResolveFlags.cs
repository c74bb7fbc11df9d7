using System;

namespace GalrozaOne.MetaAssembly;

/// <summary>
/// Flags for versioning
/// </summary>
[Flags]
public enum ResolveFlags
{
    /// <summary>
    /// Values are powers of two so they can be combined. No member is zero, so
    /// default(ResolveFlags) has no name.
    /// </summary>
    DefaultVersion=1,
    /// <summary>
    /// Exact version (assembly or type)
    /// </summary>
    StrongNamed=2,
    /// <summary>
    /// Also resolves from the folder of the initial (entry) assembly
    /// </summary>
    InitialAssembly=4,
    /// <summary>
    /// Also resolves from the assemblies embedded as resources in the initial (entry) assembly
    /// </summary>
    Embedded=8,
    /// <summary>
    /// The default resolution (as <see cref="AssemblyResolver.Setup"/> without flags)
    /// </summary>
    Setup=DefaultVersion | StrongNamed,
}
