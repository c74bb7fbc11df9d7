/// <summary>
/// Forwards to Invocation.ProceedAdvice2 in three forms: with a target and parameters, with a
/// target only, or with neither (null target and null parameter array). Every overload passes the
/// void type handle, false and a null type array, so only the target, parameters and the three
/// method handles change between calls.
/// </summary>
internal static class AdviceInvoker
{
    public static object Proceed(object target, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle abstractedMethodHandle)
    {
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(target, (object[])null, methodHandle, innerMethodHandle, abstractedMethodHandle, typeof(void).TypeHandle, false, (System.Type[])null);
    }

    public static object Proceed(object target, object[] parameters, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle abstractedMethodHandle)
    {
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(target, parameters, methodHandle, innerMethodHandle, abstractedMethodHandle, typeof(void).TypeHandle, false, (System.Type[])null);
    }

    /// <summary>
    /// Passes a null target, so this form suits calls that have no instance; the null parameter
    /// array is the same as in the first overload.
    /// </summary>
    public static object Proceed(System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle abstractedMethodHandle)
    {
        return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2((object)null, (object[])null, methodHandle, innerMethodHandle, abstractedMethodHandle, typeof(void).TypeHandle, false, (System.Type[])null);
    }
}
