/*
 * An attribute placed on constructors lets a factory inject values around a constructor call.
 * InvokeConstructor stores the resolver and the post-construct handler in a per-thread state,
 * invokes the constructor delegate, then restores the previous state. Advise runs as the
 * constructor's advice and reads that state: it resolves injections from the constructor and its
 * arguments before the body runs, then applies them to the new target afterwards. Advise therefore
 * works only while InvokeConstructor is on the same thread's call stack.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using GalrozaOne.MetaAssembly.One.Assemblies;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// Sets constructor with injections
/// </summary>
[AttributeUsage(AttributeTargets.Constructor)]
public class OneFactoryInstance : Attribute,
    IMethodAdvice
{
    /// <summary>
    /// The injection state of the constructor currently invoked.
    /// </summary>
    [ThreadStatic]
    private static InjectionState? _currentInstance;

    /// <summary>
    /// Injections for the constructor currently invoked
    /// </summary>
    private sealed class InjectionState
    {
        private InjectionFactory _resolver;
        private InjectionHandler _applier;
        public InjectionFactory GetResolver() => _resolver;

        public void SetResolver(InjectionFactory value)
        {
            _resolver = value;
        }

        public InjectionHandler GetApplier() => _applier;

        public void SetApplier(InjectionHandler value)
        {
            _applier = value;
        }
    }

    /// <summary>
    /// Invokes the constructor with injections.
    /// </summary>
    /// <param name="single">The constructor delegate.</param>
    /// <param name="injectionFactory">Resolves the injections.</param>
    /// <param name="postConstruct">The post construct.</param>
    /// <returns></returns>
    internal static object? InvokeConstructor(Delegate single, InjectionFactory injectionFactory, InjectionHandler postConstruct)
    {
        object? t;
        // Saving the previous state lets a nested creation, such as a constructor that creates
        // another instance, restore the outer state when it finishes.
        var lastInstance = _currentInstance;
        var currentInstance = new InjectionState();
        currentInstance.SetResolver(injectionFactory);
        currentInstance.SetApplier(postConstruct);
        _currentInstance = currentInstance;
        try
        {
            t = single.DynamicInvoke();
            return t;
        }
        finally
        {
            // Restored in finally so that a throwing constructor does not leave this thread's
            // state pointing at a call that has already ended.
            _currentInstance = lastInstance;
        }
    }

    /// <inheritdoc />
    public void Advise(MethodAdviceContext context)
    {
        if (_currentInstance == null)
            throw new InvalidOperationException($"Constructor of {context.TargetMethod.DeclaringType!.FullName} must be invoked with {nameof(OneFactory)}.{nameof(OneFactory.Create)}");
        var injections = _currentInstance.GetResolver()((ConstructorInfo) context.TargetMethod, context.Arguments);
        context.Proceed();
        _currentInstance.GetApplier()(context.Target, injections);
    }
}
