// Stand-in for the aspect weaver's API (MrAdvice): member visibilities a pointcut selects.
using System;

namespace GalrozaOne.MrAdvice.Annotation;

/// <summary>
/// Member visibilities.
/// </summary>
[Flags]
public enum VisibilityScope
{
    /// <summary>private</summary>
    Private = 0x01,
    /// <summary>internal</summary>
    Assembly = 0x02,
    /// <summary>protected</summary>
    Family = 0x04,
    /// <summary>private protected</summary>
    FamilyAndAssembly = 0x08,
    /// <summary>protected internal</summary>
    ProtectedInternal = 0x10,
    /// <summary>public</summary>
    Public = 0x20,
    /// <summary>Members reachable from outside the assembly: public, protected, protected internal.</summary>
    PublicMember = Public | Family | ProtectedInternal,
    /// <summary>Any member.</summary>
    Any = Private | Assembly | Family | FamilyAndAssembly | ProtectedInternal | Public,
}
