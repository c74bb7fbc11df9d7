// Stand-in for the aspect weaver's API (MrAdvice): what every advice sees of the advised call.
using System;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// The advised call: its target instance and type.
/// </summary>
public abstract class AdviceContext : IAdviceContextTarget
{
    /// <summary>
    /// Gets the target instance (null for a static member; for a constructor, the new instance once it has run).
    /// </summary>
    public object Target { get; internal set; }

    /// <summary>
    /// Gets the type that declares the advised member.
    /// </summary>
    public Type TargetType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AdviceContext"/> class.
    /// </summary>
    protected AdviceContext(object target, Type targetType)
    {
        Target = target;
        TargetType = targetType;
    }
}
