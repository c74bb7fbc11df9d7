// Stand-in for the aspect weaver's API (MrAdvice): records the calls a type-weaving advice adds.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalrozaOne.MrAdvice.Advice.Builder;

/// <summary>
/// Records calls added to a type's methods. There is no weaver here: the records are kept, nothing rewrites the type.
/// </summary>
public class TypeWeaver
{
    private readonly List<(MethodInfo Method, Delegate Call, WeaverAddFlags Flags)> _after = new();

    /// <summary>
    /// Gets the woven type.
    /// </summary>
    public Type Type { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TypeWeaver"/> class.
    /// </summary>
    public TypeWeaver(Type type)
    {
        Type = type;
    }

    /// <summary>
    /// Gets the calls added after methods (a null method stands for the finalizer).
    /// </summary>
    public IReadOnlyList<(MethodInfo Method, Delegate Call, WeaverAddFlags Flags)> AfterCalls => _after;

    /// <summary>
    /// Adds a call after the given method (the call gets the instance).
    /// </summary>
    public void After(MethodInfo method, Delegate call, WeaverAddFlags flags = WeaverAddFlags.Default)
    {
        _after.Add((method, call, flags));
    }

    /// <summary>
    /// Adds a call after the finalizer (the call gets the instance).
    /// </summary>
    public void AfterFinalizer(Delegate call, WeaverAddFlags flags = WeaverAddFlags.Default)
    {
        _after.Add((null, call, flags));
    }
}
