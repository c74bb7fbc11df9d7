/*
 * Forwards calls, with or without arguments, to Invocation.ProceedAdvice2, passing one method
 * handle in three positions and the void type handle.
 */
using System;

namespace GalrozaOne.MrAdvice;

internal static class InlinedInvocation
{
    /// <summary>
    /// Passes null where the argument array would go.
    /// </summary>
    public static object? Proceed(object? instance, RuntimeMethodHandle methodHandle) =>
        Invocation.ProceedAdvice2(instance, null, methodHandle, methodHandle, methodHandle, typeof(void).TypeHandle, false, null);

    public static object? Proceed(object? instance, object?[] arguments, RuntimeMethodHandle methodHandle) =>
        Invocation.ProceedAdvice2(instance, arguments, methodHandle, methodHandle, methodHandle, typeof(void).TypeHandle, false, null);
}
