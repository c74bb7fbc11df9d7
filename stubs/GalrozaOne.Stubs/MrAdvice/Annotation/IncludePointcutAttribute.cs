// Stand-in for the aspect weaver's API (MrAdvice): restricts the members a type-level advice applies to.
using System;

namespace GalrozaOne.MrAdvice.Annotation;

/// <summary>
/// Put on an advice class: when the advice is given on a type or an assembly, it applies only to the members
/// whose visibility is in <see cref="Scope"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Assembly, AllowMultiple = true)]
public class IncludePointcutAttribute : Attribute
{
    /// <summary>
    /// Gets or sets the visibilities selected.
    /// </summary>
    public VisibilityScope Scope { get; set; } = VisibilityScope.Any;
}
