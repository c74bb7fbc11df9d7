// Stand-in for the aspect weaver's API (MrAdvice): the entry point an advised method calls to run its advices.
using System;
using System.Linq;
using System.Reflection;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.MrAdvice;

/// <summary>
/// Runs the advices of a method, then its body.
/// </summary>
public static class Invocation
{
    /// <summary>
    /// Runs the advices given on the advised method (and on its type and assembly), then the method body, and gives
    /// the return value (for a constructor: the new instance).
    /// </summary>
    /// <param name="target">The instance (null for a static method or a constructor).</param>
    /// <param name="parameters">The arguments (null for none); advices may change them.</param>
    /// <param name="methodHandle">The advised method: its attributes name the advices.</param>
    /// <param name="innerMethodHandle">The method holding the body.</param>
    /// <param name="abstractedMethodHandle">A static <c>(object target, object[] arguments)</c> method that calls the body, when there is one; otherwise the body is called directly.</param>
    /// <param name="typeHandle">The declaring type, for methods of generic types (typeof(void) when not needed).</param>
    /// <param name="abstractedTarget">true when the method has no body of its own: only the advices run.</param>
    /// <param name="genericArguments">The method's generic arguments, for generic methods.</param>
    public static object ProceedAdvice2(object target, object[] parameters, RuntimeMethodHandle methodHandle, RuntimeMethodHandle innerMethodHandle,
        RuntimeMethodHandle abstractedMethodHandle, RuntimeTypeHandle typeHandle, bool abstractedTarget, Type[] genericArguments)
    {
        var method = GetMethod(methodHandle, typeHandle, target);
        var innerMethod = GetMethod(innerMethodHandle, typeHandle, target);
        var abstractedMethod = GetMethod(abstractedMethodHandle, typeHandle, target);
        if (genericArguments is { Length: > 0 })
        {
            if (method is MethodInfo { IsGenericMethodDefinition: true } m)
                method = m.MakeGenericMethod(genericArguments);
            if (innerMethod is MethodInfo { IsGenericMethodDefinition: true } im)
                innerMethod = im.MakeGenericMethod(genericArguments);
        }

        var invoke = abstractedTarget ? null : GetInvoke(method, innerMethod, abstractedMethod);
        return new AdviceChain(target, method, parameters, AdviceCollector.GetMethodAdvices(method), invoke).Invoke();
    }

    private static MethodBase GetMethod(RuntimeMethodHandle handle, RuntimeTypeHandle typeHandle, object target)
    {
        if (!typeHandle.Equals(typeof(void).TypeHandle))
        {
            try
            {
                return MethodBase.GetMethodFromHandle(handle, typeHandle);
            }
            catch (ArgumentException)
            {
                // not the declaring type (some callers give the return type): found below
            }
        }
        try
        {
            return MethodBase.GetMethodFromHandle(handle);
        }
        catch (ArgumentException) when (target != null)
        {
            // a method of a generic type needs the (closed) type
            return MethodBase.GetMethodFromHandle(handle, target.GetType().TypeHandle);
        }
    }

    private static Func<object, object[], object> GetInvoke(MethodBase method, MethodBase innerMethod, MethodBase abstractedMethod)
    {
        // a static (object, object[]) forwarder calls the body
        if (abstractedMethod != method && abstractedMethod is MethodInfo { IsStatic: true } forwarder
            && forwarder.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(object), typeof(object[]) }))
            return (t, a) => forwarder.Invoke(null, new[] { t, a });
        if (innerMethod is ConstructorInfo constructor)
            return (_, a) => constructor.Invoke(a);
        // the advised method itself can't be called again: it is the one that called here
        if (innerMethod == method)
            return null;
        return (t, a) => innerMethod.Invoke(t, a);
    }
}
