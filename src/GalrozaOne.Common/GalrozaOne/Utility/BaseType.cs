using System;
using System.Security;

namespace GalrozaOne.Utility;

/// <summary>
///     Base type for TypeManipulator.GetTypeHierarchy
/// </summary>
[Flags]
public enum BaseType
{
    /// <summary>
    ///     Only the type
    /// </summary>
    Type = 1,

    /// <summary>
    ///     Only base classes, not self.
    /// </summary>
    BaseTypes = 2,

    /// <summary>
    ///     Only interfaces
    /// </summary>
    Interfaces = 4,

    /// <summary>
    ///     Hierarchy and interfaces
    /// </summary>
    HierarchyAndInterfaces = Type | BaseTypes | Interfaces,

    /// <summary>
    ///     Type and recursive base types
    /// </summary>
    AllTypes = Type | BaseTypes,
}
