// Stand-in for the aspect weaver's API (MrAdvice): a field an advice adds to each advised instance.
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.MrAdvice.Introduction;

/// <summary>
/// A value an advice keeps per advised instance (per type for static members). It needs no
/// initialization: the values live beside the instances and go away with them.
/// </summary>
/// <typeparam name="TFieldType">The value type.</typeparam>
public struct IntroducedField<TFieldType>
{
    private static readonly ConditionalWeakTable<object, StrongBox<TFieldType>> InstanceValues = new();
    private static readonly ConcurrentDictionary<Type, StrongBox<TFieldType>> StaticValues = new();

    /// <summary>
    /// Gets or sets the value for the context's target.
    /// </summary>
    public TFieldType this[IAdviceContextTarget context]
    {
        get => GetBox(context).Value;
        set => GetBox(context).Value = value;
    }

    private static StrongBox<TFieldType> GetBox(IAdviceContextTarget context)
    {
        if (context.Target is { } target)
            return InstanceValues.GetValue(target, _ => new StrongBox<TFieldType>());
        return StaticValues.GetOrAdd(context.TargetType ?? typeof(object), _ => new StrongBox<TFieldType>());
    }
}
