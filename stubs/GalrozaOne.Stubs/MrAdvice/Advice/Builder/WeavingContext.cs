// Stand-in for the aspect weaver's API (MrAdvice): what a type-weaving advice gets.
using System;

namespace GalrozaOne.MrAdvice.Advice.Builder;

/// <summary>
/// The type being woven.
/// </summary>
public class WeavingContext
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WeavingContext"/> class.
    /// </summary>
    public WeavingContext(Type targetType)
    {
        TargetType = targetType;
        TypeWeaver = new TypeWeaver(targetType);
    }

    /// <summary>
    /// Gets the woven type.
    /// </summary>
    public Type TargetType { get; }

    /// <summary>
    /// Gets the weaver that records added calls.
    /// </summary>
    public TypeWeaver TypeWeaver { get; }
}
