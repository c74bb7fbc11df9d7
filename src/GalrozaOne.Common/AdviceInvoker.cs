/// <summary>
/// Static shims that forward to Invocation.ProceedAdvice2, each filling in the arguments it does
/// not take. Overloads that take a type handle pass innerMethodHandle as both the inner and the
/// abstracted handle and forward the given generic arguments. Overloads that take an abstracted
/// handle use the void type handle and null generic arguments. Every overload passes false for the
/// boolean flag.
/// </summary>
internal static class AdviceInvoker
{
    public static object ProceedFull(object target, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeTypeHandle typeHandle, System.Type[] genericArguments)
    {
        // No parameter array is supplied, so null is forwarded in its place.
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(target, null, methodHandle, innerMethodHandle, innerMethodHandle, typeHandle, false, genericArguments);
    }

    public static object ProceedWithArguments(object target, object[] parameters, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeTypeHandle typeHandle, System.Type[] genericArguments)
    {
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(target, parameters, methodHandle, innerMethodHandle, innerMethodHandle, typeHandle, false, genericArguments);
    }

    public static object ProceedWithArgumentArray(object[] parameters, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeTypeHandle typeHandle, System.Type[] genericArguments)
    {
        // Target is null, so this overload suits calls without an instance.
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(null, parameters, methodHandle, innerMethodHandle, innerMethodHandle, typeHandle, false, genericArguments);
    }

    public static object Proceed(object target, object[] parameters, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle abstractedMethodHandle)
    {
        // No type handle is taken, so the handle of void is passed in its place.
        System.RuntimeTypeHandle typeHandle = typeof(void).TypeHandle;
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(target, parameters, methodHandle, innerMethodHandle, abstractedMethodHandle, typeHandle, false, null);
    }

    public static object ProceedWithArgs(object target, object[] parameters, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle abstractedMethodHandle)
        => Proceed(target, parameters, methodHandle, innerMethodHandle, abstractedMethodHandle);

    public static object ProceedOnVoid(object target, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle abstractedMethodHandle)
    {
        System.RuntimeTypeHandle typeHandle = typeof(void).TypeHandle;
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(target, null, methodHandle, innerMethodHandle, abstractedMethodHandle, typeHandle, false, null);
    }

    public static object ProceedMinimal(object target, object[] parameters, System.RuntimeMethodHandle methodHandle)
    {
        System.RuntimeTypeHandle typeHandle = typeof(void).TypeHandle;
        // The one method handle stands in for the method, inner and abstracted handles alike.
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(target, parameters, methodHandle, methodHandle, methodHandle, typeHandle, false, null);
    }
}
