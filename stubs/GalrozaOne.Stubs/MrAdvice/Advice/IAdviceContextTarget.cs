// Stand-in for the aspect weaver's API (MrAdvice): the target part of an advice context.
using System;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// The advised target: instance and type.
/// </summary>
public interface IAdviceContextTarget
{
    /// <summary>
    /// Gets the target instance (null for a static member).
    /// </summary>
    object Target { get; }

    /// <summary>
    /// Gets the type that declares the advised member.
    /// </summary>
    Type TargetType { get; }
}
