using System.Diagnostics;
using System.Reflection;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.MrAdvice.Introduction;

namespace GalrozaOne.Utility;

/// <summary>
///   This attribute injects a check on <see cref="IDisposable.Dispose" />, to make sure that the code is actually executed only once
///   Add this attribute, where appropriate, on the dispose method
/// </summary>
/// <seealso cref="Attribute" />
/// <seealso cref="IMethodAdvice" />
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
public class DisposeOnce : Attribute, IMethodAdvice
{
    [NonSerialized] public SharedIntroducedField<bool> Disposed;
    
    
    [DebuggerStepThrough]
    void IMethodAdvice.Advise(MethodAdviceContext context)
    {
        // Once this flag is set for the target, every later call returns without running the
        // method again.
        if (Disposed[context])
            return;
        
        // Set before the destructor and the method body run, so a re-entrant call from either one
        // returns early instead of recursing.
        Disposed[context] = true;
        
        var destructor = GetDestructor(context);
        // When the advised method is not the destructor itself, the destructor runs first.
        if (context.TargetMethod != destructor)
            destructor!.Invoke(context.Target, Array.Empty<object>());

        context.Proceed();
    }
    
    
    [NonSerialized] 
    public SharedIntroducedField<MethodInfo> Destructor;

    /// <summary>
    ///   Gets the destructor.
    /// </summary>
    [DebuggerStepThrough]
    private MethodInfo? GetDestructor(IAdviceContextTarget context)
    {
        var destructor = Destructor[context];
        if (destructor != null)
            return destructor;
        destructor = TypeUtility.GetDestructor(context.TargetType);
        Destructor[context] = destructor;
        return destructor;
    }
}
