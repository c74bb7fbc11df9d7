/// <summary>
/// Forwards calls to GalrozaOne.MrAdvice.Invocation.ProceedAdvice2, always passing the void type
/// handle, false and a null type array alongside the three method handles. The three helpers differ
/// only in what they leave null: ProceedWithArgs passes both the instance and the argument array,
/// ProceedWithHandles passes a null instance, and ProceedWithInstance passes a null argument array.
/// </summary>
internal static class AdviceInvoker
{
  public static object ProceedWithArgs(object? instance, object?[] arguments, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle delegateMethodHandle)
  {
    return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(instance, arguments, methodHandle, innerMethodHandle, delegateMethodHandle, typeof(void).TypeHandle, false, (System.Type[]?)null);
  }
  public static object ProceedWithHandles(object?[] arguments, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle delegateMethodHandle)
  {
    return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2((object?)null, arguments, methodHandle, innerMethodHandle, delegateMethodHandle, typeof(void).TypeHandle, false, (System.Type[]?)null);
  }
  public static object ProceedWithInstance(object? instance, System.RuntimeMethodHandle methodHandle, System.RuntimeMethodHandle innerMethodHandle, System.RuntimeMethodHandle delegateMethodHandle)
  {
    return GalrozaOne.MrAdvice.Invocation.ProceedAdvice2(instance, (object?[]?)null, methodHandle, innerMethodHandle, delegateMethodHandle, typeof(void).TypeHandle, false, (System.Type[]?)null);
  }
}
