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
}
